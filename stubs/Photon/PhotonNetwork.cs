// Stand-in for PUN's PhotonNetwork, offline: connecting succeeds at once, this client is the only player and the master of a local room,
// no other room is open to join, Instantiate and RPCs run here, and events raised for the game server are kept where the server side
// would take them.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public delegate void EventCallback(byte eventCode, object content, int senderId);

public enum ClientState { PeerCreated, ConnectedToMaster, Joined, Disconnected }

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
}

public class RoomOptions
{
    public byte MaxPlayers;
    public string[] Plugins;
    public string[] CustomRoomPropertiesForLobby;
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
}

public class AuthenticationValues
{
    public AuthenticationValues() { }
    public AuthenticationValues(string userId) => UserId = userId;

    public string UserId { get; set; }
}

// Why a connection could not be made or was lost.
public enum DisconnectCause { DisconnectByServerLogic }

public static class SceneManagerHelper
{
    public static int ActiveSceneBuildIndex => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
}

public class TypedLobby { }

public class Room
{
    internal Room(string name, RoomOptions options)
    {
        Name = name;
        Options = options;
    }

    public string Name { get; }
    // The options it was made with: its size, the server plugins and the properties the lobby matches.
    internal RoomOptions Options { get; }
}

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    public static EventCallback OnEventCall;

    // The events raised for the game server, in order, and the calls waiting for the server's next dispatch.
    internal static readonly List<(byte eventCode, object content, bool sendReliable)> Raised = new List<(byte, object, bool)>();
    static readonly List<Action> Pending = new List<Action>();
    static int _lastViewId;

    static PhotonNetwork()
    {
        Engine.Updated += () =>
        {
            var due = Pending.ToArray();
            Pending.Clear();
            foreach (var call in due) call();
        };
        Engine.Resetting += () =>
        {
            connectionStateDetailed = ClientState.PeerCreated;
            autoJoinLobby = true;
            AuthValues = null;
            BackgroundTimeout = 60f;
            LastConnection = null;
            room = null;
            player = new PhotonPlayer(1);
            playerName = string.Empty;
            OnEventCall = null;
            ServerTimeOffset = 0;
            Raised.Clear();
            Pending.Clear();
            _lastViewId = 0;
        };
    }

    // The server's clock runs with real time, from where the host sets it.
    internal static double ServerTimeOffset;

    public static double time => Time.unscaledTime + ServerTimeOffset;
    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;
    public static bool connected => connectionStateDetailed == ClientState.ConnectedToMaster || connectionStateDetailed == ClientState.Joined;
    public static bool inRoom => room != null;
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(1);
    public static string playerName { get; set; } = string.Empty;
    public static bool isMasterClient => true;
    public static int sendRateOnSerialize { get; set; } = 10;
    public static bool autoJoinLobby { get; set; } = true;
    public static AuthenticationValues AuthValues { get; set; }
    // Seconds the connection is kept while the app is in the background.
    public static float BackgroundTimeout { get; set; } = 60f;
    // The connection last asked for: the master server's address and port, the app id and the game version.
    internal static (string address, int port, string appID, string gameVersion)? LastConnection { get; private set; }

    public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion)
    {
        LastConnection = (masterServerAddress, port, appID, gameVersion);
        connectionStateDetailed = ClientState.ConnectedToMaster;
        SendMonoMessage("OnConnectedToMaster");
        return true;
    }

    // Connects again with the settings of the last connection.
    public static bool Reconnect()
    {
        if (LastConnection == null || connected) return false;
        var (address, port, appID, gameVersion) = LastConnection.Value;
        return ConnectToMaster(address, port, appID, gameVersion);
    }

    // This client is the server's only player, so no room of another is open to join: a random join fails, and so does a
    // join by name.
    public static bool JoinRandomRoom(ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!connected || inRoom) return false;
        SendMonoMessage("OnPhotonRandomJoinFailed");
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!connected || inRoom) return false;
        SendMonoMessage("OnPhotonJoinRoomFailed");
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!connected || inRoom) return false;
        room = new Room(roomName ?? Guid.NewGuid().ToString(), roomOptions);
        connectionStateDetailed = ClientState.Joined;
        SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
        return true;
    }

    public static void Disconnect()
    {
        if (inRoom)
        {
            room = null;
            SendMonoMessage("OnLeftRoom");
        }
        connectionStateDetailed = ClientState.Disconnected;
        SendMonoMessage("OnDisconnectedFromPhoton");
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room");
            return false;
        }
        Raised.Add((eventCode, eventContent, sendReliable));
        return true;
    }

    // The game server's side: an event it sends reaches the clients as a table holding the message under key 0.
    internal static void ServerSend(byte eventCode, byte[] message)
    {
        OnEventCall?.Invoke(eventCode, new Dictionary<byte, object> { { 0, message } }, 0);
    }

    public static int AllocateViewID() => player.ID * MAX_VIEW_IDS + ++_lastViewId;

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
    {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        var go = Object.Instantiate(prefab, position, rotation);
        foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
        {
            view.viewID = AllocateViewID();
            view.ownerId = player.ID;
            view.instantiationData = data;
        }
        var info = new PhotonMessageInfo(player, time);
        go.SendMessage("OnPhotonInstantiate", info, SendMessageOptions.DontRequireReceiver);
        return go;
    }

    public static void Destroy(PhotonView targetView) => Object.Destroy(targetView.gameObject);

    internal static void Dispatch(Action call) => Pending.Add(call);

    // PUN's callbacks reach every active script that has a method of the name.
    static void SendMonoMessage(string methodName)
    {
        foreach (var script in Object.FindObjectsOfType<MonoBehaviour>())
            Engine.Call(script, methodName);
    }
}
