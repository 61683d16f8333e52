/*
 * Puts the client into a one-player room for the tutorial. Awake injects dependencies and Start
 * sets a random user id. The first Update that finds the client offline connects to the master
 * server, and OnConnectedToMaster sets the nickname and joins a random one-player room or, through
 * OnPhotonRandomJoinFailed, creates one. A failed connect or dropped connection shows a localized
 * dialog that reconnects or reloads a level, and both report the cause to game statistics. A pause
 * or resume while disconnected and before the tutorial mission is finished shows the reload
 * dialog.
 */
using LordaraLib.UI;
using UnityDI;
using UnityEngine;

public partial class ConnectAndJoinTutorial : Photon.PunBehaviour
{
    public bool AutoConnect;
    /// <summary>
    /// Cleared by the first connect attempt, so Update connects at most once.
    /// </summary>
    public bool ConnectInUpdate;
    // Set once this client is in its room.
    public bool started;
    /// <summary>
    /// Read without a null check in OnConnectedToMaster, so injection must supply it.
    /// </summary>
    [Inject] private LordaraLib.SharedLogic.Modules.PlayerIdentity _playerIdentity;
    [Inject] private LordaraLib.SharedLogic.Modules.LocalizationData _localizationData;
    [Inject] private LordaraLib.SharedLogicClient.TutorialModule _tutorialModule;

    public ConnectAndJoinTutorial()
    {
        this.AutoConnect = true;
        this.ConnectInUpdate = true;
    }

    void Awake()
    {
        // Runs before Start and the Photon callbacks, so the injected fields are set when they are
        // used.
        UnityDI.ContainerHolder.Container.BuildUp(this);
    }

    // Use this for initialization
    public virtual void Start()
    {
        // Keeps the flow on the master server, so success arrives as OnConnectedToMaster.
        PhotonNetwork.autoJoinLobby = false;

        // Random per-session user id, seeded anew each session.
        UnityEngine.Random.seed = System.Guid.NewGuid().GetHashCode();
        string userId = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString();
        // Set before Update connects so the session uses this id.
        PhotonNetwork.AuthValues = new AuthenticationValues(userId);
    }

    // Connect with Photon on level start
    public virtual void Update()
    {
        if (this.ConnectInUpdate && this.AutoConnect && !PhotonNetwork.connected)
        {
            Debug.Log("Update() was called by Unity. Scene is loaded. Let's connect to the Photon Master Server. Calling: PhotonNetwork.ConnectUsingSettings();");

            // Cleared before connecting so later frames don't start a second attempt while this
            // one is pending.
            this.ConnectInUpdate = false;            
			PhotonNetwork.ConnectToMaster(PingServers.PhotonServerDescription.Uri, PingServers.PhotonServerDescription.Port, "YOUR_PHOTON_APP_ID", "tutorial");
        }
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room. Calling: PhotonNetwork.JoinRandomRoom();");
		// Set before joining so the nickname is already in place when the client enters the room.
		PhotonNetwork.player.NickName = _playerIdentity.PlayerName;
		// Unfiltered join limited to rooms sized for one player.
		PhotonNetwork.JoinRandomRoom(null, 1);
    }


    public virtual void OnPhotonRandomJoinFailed()
    {
        Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one. Calling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = 4}, null);");

        // A null name lets Photon pick one, giving this client a private room.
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
				// A successful reconnect returns through OnConnectedToMaster to the room join.
				PhotonNetwork.Reconnect();
			},
		};
		GenericMessageBoxScreen.Show(msgBox);

		DesertWars.GameStatistics.OnUnableToConnect(cause.ToString());
	}

	void OnApplicationPause(bool paused)
	{
		// The paused flag is not checked, so this runs on both pause and resume, and it doesn't
		// disconnect.
		if (!PhotonNetwork.connected && !_tutorialModule.TutorialMissionFinished)
		{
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
		// The base handler runs before the dialog is shown.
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
				// Reloading the level restarts the whole connect flow from Update.
				loaderLevel.ReloadLevel("Desert_Cosmodrome");
			},
		};
		GenericMessageBoxScreen.Show(msgBox);

		DesertWars.GameStatistics.OnDisconnect(cause.ToString());
	}
}
