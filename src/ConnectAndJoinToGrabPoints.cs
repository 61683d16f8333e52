/*
 * Matchmaks the client into multiplayer rooms and tracks progress in PunState. The first Update
 * that finds the client offline connects to the master server. OnConnectedToMaster then creates a
 * room (host, noob or failed integrity check), rejoins RoomId, or joins a random room filtered by
 * ExpectedCustomRoomProperties and MaxPlayers. Room creation picks a per-mode server plugin and
 * publishes properties whose target score and durations grow with matches won. After a room is
 * created or joined, generated bots are sent to the server. Failures show localized dialogs that
 * lead to the main menu, a reconnect or a level reload, depending on tutorial progress.
 */
using System;
using System.Collections;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityEngine;
using UnityDI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public partial class ConnectAndJoinToGrabPoints : Photon.PunBehaviour
{
	/// <summary>
	/// Progress runs None, Connecting, RoomJoining, RoomCreating, then RoomCreated or RoomJoined;
	/// any failure sets Fail, and ProcessDisconnect resets to None.
	/// </summary>
	public enum State { None, Connecting, RoomJoining, RoomCreating, RoomCreated, RoomJoined, Fail }

	public bool AutoConnect;
	// The room the matchmaker picked, and whether this client makes it.
	public string RoomId;
	/// <summary>
	/// When true, OnConnectedToMaster skips joining and creates a room named RoomId.
	/// </summary>
	public bool IsHost;
	public State PunState;
	// Debug switches: rooms made without a skirmish, or with one that never ends.
	public bool NoSkirmish;
	public bool LongSkirmish;
	/// <summary>
	/// Private and true from construction, so the component connects only once in its lifetime.
	/// </summary>
	private bool ConnectInUpdate;
	/// <summary>
	/// Prefixed to the scene build index to form the game version, e.g. "1.3" for build index 3,
	/// which keeps clients in different scenes apart.
	/// </summary>
	private int Version;
	/// <summary>
	/// These three tables are indexed by matches won, capped at the last entry: 2 wins give target
	/// 5, skirmish 5 and match 150; 10 wins give 10, 15 and 150.
	/// </summary>
	private int[] _targetScores;
	private int[] _skirmishDurations;
	private int[] _matchDurations;
	/// <summary>
	/// Taken from TeamDeathmatchGameMode in Start; sets the room size, the random-join filter and
	/// the bot count.
	/// </summary>
	private int MaxPlayers;
	/// <summary>
	/// Created on first use in SendBots and reused afterwards.
	/// </summary>
	private BotGenerator _botGenerator;
	[Inject] private LordaraLib.ServerClientUtils.RequestQueue _requestQueue;
	[Inject] private LordaraLib.ClientConfig.Config _config;
	[Inject] private ExperienceModule _expModule;
	[Inject] private PlayerIdentity _playerIdentity;
	[Inject] private LocalizationData _localizationData;
	[Inject] private LordaraLib.SharedLogicClient.TutorialModule _tutorialModule;

	public ConnectAndJoinToGrabPoints()
	{
		ConnectInUpdate = true;
		AutoConnect = true;

		Version = 1;
		_targetScores = new[] { 3, 5, 5, 5, 7, 7, 10 };
		_skirmishDurations = new[] { 0, 5, 5, 15};
		_matchDurations = new[] {90, 150};
	}


	public virtual void Start()
	{
		// Injection happens here, so injected fields are null until Start has run.
		UnityDI.ContainerHolder.Container.BuildUp(this);
		PhotonNetwork.autoJoinLobby = false;
		// Uses the server-side player id rather than a random one, so the id stays the same across
		// sessions.
		var userId = _requestQueue.PlayerId.ToString();
		PhotonNetwork.AuthValues = new AuthenticationValues { UserId = userId };

		MaxPlayers = TeamDeathmatchGameMode.MaxPlayers;
	}

	private IEnumerator DisconnectCr()
	{
		// Drops the connection, waits 3 seconds, then runs the failure handler as if the server
		// had disconnected.
		PhotonNetwork.Disconnect();
		yield return new WaitForSeconds(3);
		OnConnectionFail(DisconnectCause.DisconnectByServerLogic);
	}

	public virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.F10))
		{
			// Shows the failure dialog without actually disconnecting.
			this.OnConnectionFail(DisconnectCause.DisconnectByServerLogic);
		}

		if (Input.GetKeyDown(KeyCode.F11))
		{
			StartCoroutine(DisconnectCr());
		}

		if (ConnectInUpdate && AutoConnect && !PhotonNetwork.connected)
		{
			Debug.Log("Update() was called by Unity. Scene is loaded. Let's connect to the Photon Master Server. Calling: PhotonNetwork.ConnectUsingSettings();");

			ConnectInUpdate = false;
			PunState = State.Connecting;
			PhotonNetwork.ConnectToMaster(
				PingServers.PhotonServerDescription.Uri
				, PingServers.PhotonServerDescription.Port
				, "YOUR_PHOTON_APP_ID"
				, Version + "." + SceneManagerHelper.ActiveSceneBuildIndex);
		}
	}

	/// <summary>
	/// A new table on every read, so callers can add keys without affecting later reads. Integrity
	/// is 1 only when the integrity check passes and ping is at most 200. Used both as the join
	/// filter and as the base of new room properties, so created rooms match clients with equal
	/// values.
	/// </summary>
	Hashtable ExpectedCustomRoomProperties
	{
		get
		{
			return new Hashtable
			{
				{ "version", _config.PhotonServerVersion },
				{ "Noob", IsNoob ? 1 : 0 },
				{ "Integrity", APKIntegrityChecker.CanPlayWithOthers() && PingServers.CurrentPing <= 200 ? 1 : 0 },
				{ "Tier", Tier },
				{ "Level", SceneManagerExtensions.CurrentSceneName },
				{ "Mode", GetPhotonPropertiesMode() },
			};
		}
	}

	private int GetTargetScore()
	{
		// GrabPoints uses a fixed 7; other modes scale with wins, e.g. 0 wins give 3 and 4 wins
		// give 7.
		if(GameModePicker.GameMode == GameMode.GrabPoints)
		{
			return 7;
		}

		var idx = Mathf.Min(_matchesWon, _targetScores.Length - 1);
		return _targetScores[idx];
	}

	private int GetSkirmishDuration()
	{
		// NoSkirmish is checked first, so it takes priority over LongSkirmish.
		if(NoSkirmish)
		{
			return 0;
		}

		if(LongSkirmish)
		{
			return 999999;
		}

		var idx = Mathf.Min(_matchesWon, _skirmishDurations.Length - 1);
		return _skirmishDurations[idx];
	}

	private int GetMatchDuration()
	{
		var idx = Mathf.Min(_matchesWon, _matchDurations.Length - 1);
		return _matchDurations[idx];
	}

	private Hashtable NewRoomProperties
	{
		get
		{
			Hashtable expectedCustomRoomProperties = this.ExpectedCustomRoomProperties;
			// These three match settings are absent from the join filter, so joining clients
			// accept whatever values the room was created with.
			expectedCustomRoomProperties["TargetScore"] = GetTargetScore();
			expectedCustomRoomProperties["SkirmishDuration"] = GetSkirmishDuration();
			expectedCustomRoomProperties["MatchDuration"] = GetMatchDuration();
			return expectedCustomRoomProperties;
		}
	}

	private string GetPhotonPropertiesMode()
	{
		switch(GameModePicker.GameMode)
		{
			case GameMode.GrabPoints: return "GrabPoints";
			case GameMode.TeamDeathmatch: return "TeamDeathmatch";
			case GameMode.Survival: return "Survival";
			// Any other mode publishes "undef" in the Mode property.
			default: return "undef";
		}
	}

	private void SendBots()
	{
        if(_botGenerator == null)
        {
            _botGenerator = new BotGenerator();
        }
		// For example, MaxPlayers 4 gives 7 bots.
		var botCount = MaxPlayers * 2 - 1;
        // Generation or send errors are only logged, so room setup continues without bots.
        try
        {
            var bots = _botGenerator.GenerateBots(botCount);
            var msg = new DesertWarsClientMessage { BotStates = bots };
            PhotonServerInterface.SendMessageToServer(msg);
        }
        catch (Exception e)
        {
            Debug.LogError("Bot generation failed. " + e);
        }
	}

	public override void OnCreatedRoom()
	{
		PunState = State.RoomCreated;

		SendBots();
	}

	#region Photon.PunBehaviour CallBacks

	public override void OnConnectedToMaster()
	{
		// Lets the connection outlive up to 10 seconds of the app being in the background.
		PhotonNetwork.BackgroundTimeout = 10;
		PunState = State.RoomJoining;

		Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room.");
		// Falls back to a fixed name when no identity was injected.
		PhotonNetwork.player.NickName = _playerIdentity == null ? "DebugPlayerName" : _playerIdentity.PlayerName;

		if (IsHost)
		{
			Debug.Log("Im a host, proceeding to the room creation");
			// A direct call, not a Photon callback; it creates the room.
			this.OnPhotonRandomJoinFailed();
		}
		else if(!string.IsNullOrEmpty(RoomId) && PhotonNetwork.JoinRoom(RoomId))
		{
			Debug.Log("Calling: PhotonNetwork.ReJoin(" + RoomId + ");");
		}
		else if(IsNoob)
		{
			this.OnPhotonRandomJoinFailed();
		}
		else if(!APKIntegrityChecker.CanPlayWithOthers())
		{
			this.OnPhotonRandomJoinFailed();
		}
		else
		{
			Debug.Log("Calling: PhotonNetwork.JoinRandomRoom();");
			PhotonNetwork.JoinRandomRoom(ExpectedCustomRoomProperties, (byte)MaxPlayers);
		}
	}

	bool IsNoob
	{
		get
		{
			// A missing module counts as noob, which routes the client to creating its own room.
			return _expModule == null || _expModule.IsNoob;
		}
	}

	int Tier
	{
		get
		{
			if (_expModule == null)
			{
				return 0;
			}

			// Logs on every read, and ExpectedCustomRoomProperties reads Tier each time it is
			// built.
			Debug.Log("MATCHMAKING TIER: " + _expModule.Tier + " Total Car Power: " + _expModule.TotalCurrentCarRating + " (CarPowerMod: " + _expModule.CurrentCarRatingOffset + ")");
			return _expModule.Tier;
		}
	}

	/// <summary>
	/// Without the module, 2 wins are assumed, which selects target 5, skirmish 5 and match 150.
	/// </summary>
	int _matchesWon => _expModule != null ? _expModule.MatchesWon : 2;

	public virtual void OnPhotonRandomJoinFailed()
	{
		PunState = State.RoomCreating;
		Debug.Log("OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one. Calling: PhotonNetwork.CreateRoom(" + RoomId + ", new RoomOptions() {maxPlayers = 4}, null);");

		// Stays null for modes other than the three handled, so no plugin is requested.
		string[] plugins = null;
        string pluginVersion = _config.PhotonPluginVersion;
        if (GameModePicker.GameMode == GameMode.TeamDeathmatch)
        {
            plugins = new[] { "TeamDeathmatchPlugin:" + pluginVersion };
        }
        else if (GameModePicker.GameMode == GameMode.GrabPoints)
        {
            plugins = new[] { "GrabPointsPlugin:" + pluginVersion };
        }
        else if (GameModePicker.GameMode == GameMode.Survival)
        {
            plugins = new[] { "SurvivalPlugin:" + pluginVersion };
        }

        // A null RoomId lets Photon generate the room name.
        var roomName = RoomId;
        var roomOptions = new RoomOptions()
        {
            MaxPlayers = (byte) MaxPlayers,
            Plugins = plugins,
            CustomRoomPropertiesForLobby = NewRoomProperties.Keys.Select(c => c.ToString()).ToArray(),
			CustomRoomProperties = NewRoomProperties
        };
        PhotonNetwork.CreateRoom(roomName, roomOptions, null);
	}

	public override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		PunState = State.Fail;
		GenericMessageBoxDef msgBox = new GenericMessageBoxDef()
		{
			Icon = "message_box_important",
			Caption = _localizationData.Get("ConnectionLost"),
			Description = string.Format(_localizationData.Get("CheckConnection"), cause),
			ButtonALabel = _localizationData.Get("ReturnToMenu"),
			ButtonAAction = () =>
			{
				// Players who skipped or finished the first battle go to the menu; others
				// reconnect to continue.
				if (_config.SkipTutorial || _tutorialModule.FirstBattleFinished)
				{
					var menuInit = UnityDI.ContainerHolder.Container.Resolve<DesertWars.MenuInitializer>();
					menuInit.GotoMainMenu(false);
				}
				else
				{
					PhotonNetwork.Reconnect();
				}
			},
		};
		GenericMessageBoxScreen.Show(msgBox);

		DesertWars.GameStatistics.OnUnableToConnect(cause.ToString());
	}
	#endregion

	public void ProcessDisconnect()
	{
		PunState = State.None;		
		// Unlike the connect-failure dialog, only FirstBattleFinished is checked here, not
		// SkipTutorial.
		if (_tutorialModule.FirstBattleFinished)
		{
			var menuInit = UnityDI.ContainerHolder.Container.Resolve<DesertWars.MenuInitializer>();
			menuInit.GotoMainMenu(false);
		}
		else
		{
			var loaderLevel = UnityDI.ContainerHolder.Container.Resolve<LevelInitializer>();
			loaderLevel.ReloadLevel("Desert_Cosmodrome");
		}
	}

	public override void OnJoinedRoom()
	{
		PunState = State.RoomJoined;
		Debug.Log("OnJoinedRoom(): Match guid: " + PhotonNetwork.room.Name);
		
		// Sends bots on join as well as on creation, so clients joining an existing room also send
		// them.
		SendBots();
	}

	public override void OnConnectionFail(DisconnectCause cause)
	{
		// After the base handler, state becomes Fail, a dialog appears and statistics are sent;
		// the active game mode then leaves the battle if one exists.
		base.OnConnectionFail(cause);
		PunState = State.Fail;

		GenericMessageBoxDef msgBox = new GenericMessageBoxDef()
		{
			Icon = "message_box_important",
			Caption = _localizationData.Get("ConnectionLost"),
			Description = string.Format(_localizationData.Get("CheckConnection"), cause),
			ButtonALabel = _localizationData.Get("ReturnToMenu"),
			ButtonAAction = () =>
			{
				ProcessDisconnect();
			},
		};
		GenericMessageBoxScreen.Show(msgBox);

		DesertWars.GameStatistics.OnDisconnect(cause.ToString());
		if (GameModePicker.instance != null && GameModePicker.instance.GameModeObject != null)
		{
			GameModePicker.instance.GameModeObject.OnLeaveBattle("Disconnect");
		}
	}
}
