/*
 * Connects a debug scene to Photon and puts the client in a room of its own. Awake injects
 * dependencies. Start sets a random user id. The first Update that finds the client offline
 * connects to the master server, and OnConnectedToMaster then tries a random one-player room, with
 * OnPhotonRandomJoinFailed creating one instead. A failed connect, a dropped connection or a pause
 * (except on iPhone) shows a localized message box whose button reconnects or reloads a level, and
 * the two failure paths also report the cause to game statistics.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityEngine;

public partial class ConnectAndJoinDebugScene : Photon.PunBehaviour
{
	/// <summary>
	/// Update connects only while both flags are true and the client is offline.
	/// </summary>
	public bool AutoConnect;
	/// <summary>
	/// Cleared by the first connect attempt, so Update connects at most once; later attempts come
	/// only from Reconnect in the failure dialog.
	/// </summary>
	public bool ConnectInUpdate;
	// Set once this client is in its room.
	public bool started;
	/// <summary>
	/// Filled by BuildUp in Awake and read by every message box this class builds.
	/// </summary>
	[UnityDI.Inject] private LocalizationData _localizationData;

	public ConnectAndJoinDebugScene()
	{
		AutoConnect = true;
		ConnectInUpdate = true;
	}

	void Awake()
	{
		// Runs before Start and before any Photon callback, so _localizationData is set before any
		// dialog is built.
		UnityDI.ContainerHolder.Container.BuildUp(this);
	}

	public virtual void Start()
	{
		// With the lobby off, a successful connect ends in OnConnectedToMaster rather than a lobby
		// join.
		PhotonNetwork.autoJoinLobby = false;

		// A fresh seed gives a random user id each session. Range excludes int.MaxValue as its
		// upper bound.
		UnityEngine.Random.seed = System.Guid.NewGuid().GetHashCode();
		// The id is a decimal string and may be negative, e.g. "-1834920211".
		string userId = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
		// Must be set before Update calls ConnectToMaster, or the connection goes out without this
		// id.
		PhotonNetwork.AuthValues = new AuthenticationValues(userId);
	}

	// Connect with Photon on level start
	public virtual void Update()
	{
		if (ConnectInUpdate && AutoConnect && !PhotonNetwork.connected)
		{
			Debug.Log("Update() was called by Unity. Scene is loaded. Let's connect to the Photon Master Server. Calling: PhotonNetwork.ConnectUsingSettings();");

			// Cleared before the call so a slow or failing connect is not started again on later
			// frames.
			ConnectInUpdate = false;
			PhotonNetwork.ConnectToMaster(PingServers.PhotonServerDescription.Uri, PingServers.PhotonServerDescription.Port, "YOUR_PHOTON_APP_ID", "tutorial");
		}
	}

	public override void OnConnectedToMaster()
	{
		Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room. Calling: PhotonNetwork.JoinRandomRoom();");
		// No property filter, and only rooms sized for one player match.
		PhotonNetwork.JoinRandomRoom(null, 1);
	}


	public virtual void OnPhotonRandomJoinFailed()
	{
		Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one. Calling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = 4}, null);");

		// A null name lets Photon generate one, so each created room is unique to this client.
		PhotonNetwork.CreateRoom(null, new RoomOptions() { MaxPlayers = 1 }, null);
	}

	public override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		GenericMessageBoxDef msgBox = new GenericMessageBoxDef()
		{
			Icon = "message_box_important",
			Caption = _localizationData.Get("ConnectionLost"),
			Description = string.Format(_localizationData.Get("CheckConnection"), cause),
			ButtonALabel = _localizationData.Get("common_ok"),
			ButtonAAction = () =>
			{
				// On success this leads back to OnConnectedToMaster and the room join.
				PhotonNetwork.Reconnect();
			},
		};
		GenericMessageBoxScreen.Show(msgBox);

		DesertWars.GameStatistics.OnUnableToConnect(cause.ToString());
	}

	void OnApplicationPause(bool paused)
	{
		if (paused && Application.platform != RuntimePlatform.IPhonePlayer)
		{
			// Disconnects first, so the dialog's level reload starts from a disconnected client.
			PhotonNetwork.Disconnect();

			GenericMessageBoxDef msgBox = new GenericMessageBoxDef()
			{
				Icon = "message_box_important",
				Caption = _localizationData.Get("ConnectionLost"),
				Description = string.Format(_localizationData.Get("CheckConnection"), string.Empty),
				ButtonALabel = _localizationData.Get("common_ok"),
				ButtonAAction = () =>
				{
					var loaderLevel = UnityDI.ContainerHolder.Container.Resolve<DesertWars.LevelInitializer>();
					loaderLevel.ReloadLevel("Desert_Cosmodrome");
				},
			};
			GenericMessageBoxScreen.Show(msgBox);
		}
	}

	public override void OnJoinedRoom()
	{
		Debug.Log("OnJoinedRoom() called by PUN. Now this client is in a room. From here on, your game would be running. For reference, all callbacks are listed in enum: PhotonNetworkingMessage");

		if (!started)
		{
			started = true;
		}
	}

	public override void OnConnectionFail(DisconnectCause cause)
	{
		// Runs the base handler before the dialog and statistics.
		base.OnConnectionFail(cause);

		GenericMessageBoxDef msgBox = new GenericMessageBoxDef()
		{
			Icon = "message_box_important",
			Caption = _localizationData.Get("ConnectionLost"),
			Description = string.Format(_localizationData.Get("CheckConnection"), cause),
			ButtonALabel = _localizationData.Get("common_ok"),
			ButtonAAction = () =>
			{
				var loaderLevel = UnityDI.ContainerHolder.Container.Resolve<DesertWars.LevelInitializer>();
				// Reloads the level rather than reconnecting, so the scene starts its connection
				// over through Update.
				loaderLevel.ReloadLevel("Desert_Cosmodrome");
			},
		};
		GenericMessageBoxScreen.Show(msgBox);

		DesertWars.GameStatistics.OnDisconnect(cause.ToString());
	}
}
