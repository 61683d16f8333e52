/*
 * Exercises the game-server connections on scenes booted through the shared scene-test base: the
 * battle connection found on the battle level, and the tutorial connection a new player's boot
 * loads. Each test drives the connection through the network layer's Disconnect and Reconnect and
 * the connection's own callbacks. The outcome is read back from the state the connection keeps,
 * the room options it created, the messages it raised and the top dialog of the resolved Gui. Box
 * and Press act only on whatever dialog is on top, so each test calls them right after the step
 * that opens the dialog it means.
 */
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using MessagePack;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using State = ConnectAndJoinToGrabPoints.State;

// The connections to the game server: the battle's routed rooms with bots, and the tutorial's room of one.
public class ConnectionTests : SceneTest
{
    /// <summary>
    /// Every failure callback here is given this cause, so the dialog texts and statistics events
    /// below can be matched word for word.
    /// </summary>
    const DisconnectCause Cause = DisconnectCause.DisconnectByServerLogic;

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static Gui Gui => Resolve<Gui>();
    /// <summary>
    /// Reads the top dialog's description; it throws when no dialog is open, because TopDialog is
    /// then null.
    /// </summary>
    static string Box => Gui.TopDialog.transform.Find("description").GetComponent<TMPro.TextMeshProUGUI>().text;
    static void Press() => Gui.TopDialog.transform.Find("buttonA").GetComponent<Button>().onClick.Invoke();

    // The tutorial's connection on the battle level a new player's boot loads in tutorial mode.
    static ConnectAndJoinTutorial Tutorial()
    {
        BootNewPlayer();
        Resolve<PlayerIdentity>().SetPlayerName("Bob");
        // Three frames give the battle level time to load and the tutorial connection time to join
        // its room before it is looked up.
        for (var i = 0; i < 3; i++) Engine.Step(0f);
        return Object.FindObjectOfType<ConnectAndJoinTutorial>();
    }

    static void Key(KeyCode key)
    {
        // The key is held down for exactly one frame, so the connection's debug-key check sees a
        // single press.
        Input.SetKey(key, true);
        Engine.Step(0f);
        Input.SetKey(key, false);
    }

    [Fact]
    public void BattleConnectionMakesTheNoobsRoomForTheModeAndSendsItsBots()
    {
        EnterBattle();
        var connection = Object.FindObjectOfType<ConnectAndJoinToGrabPoints>();
        var options = PhotonNetwork.room.Options;
        // The game version joins "1." to the battle level's build index, so a client on another
        // level never lands in the same room.
        Assert.Equal((State.RoomJoined, "1." + SceneManager.GetActiveScene().buildIndex, "TeamDeathmatchPlugin:1.0"), (connection.PunState, PhotonNetwork.LastConnection.Value.gameVersion, options.Plugins.Single()));
        Assert.Equal(new object[] { "1.0", 1, 0, Resolve<ExperienceModule>().Tier, BattleScene.Name, "TeamDeathmatch", 3, 0, 90 },
            new[] { "version", "Noob", "Integrity", "Tier", "Level", "Mode", "TargetScore", "SkirmishDuration", "MatchDuration" }.Select(key => options.CustomRoomProperties[key]));
        // The first event raised after joining carries the bots, MessagePack-serialized; each must
        // name an upgrade the definitions know.
        var bots = MessagePackSerializer.Deserialize<DesertWarsClientMessage>((byte[])PhotonNetwork.Raised[0].content).BotStates;
        Assert.Equal((11, true), (bots.Count, bots.All(bot => Resolve<Definitions>().CarUpgradeDefDict.ContainsKey(bot.UpgradeId))));
    }

    [Fact]
    public void BattleConnectionRoutesTheHostARejoinAnUncheckedBuildAndTheRestByProperties()
    {
        EnterBattle();
        var connection = Object.FindObjectOfType<ConnectAndJoinToGrabPoints>();
        for (var i = 0; i < 3; i++) Resolve<ExperienceModule>().AddBattleExp(true, 0);
        // Each route disconnects and reconnects, so the connection picks its join path again, and
        // the log of that pass is returned for matching.
        string Route() => Log(() => { PhotonNetwork.Disconnect(); PhotonNetwork.Reconnect(); });
        connection.IsHost = true;
        Assert.Contains("Im a host", Route());
        (connection.IsHost, connection.RoomId) = (false, "match");
        Assert.Contains("ReJoin(match)", Route());
        connection.RoomId = "";
        // With no room id and a build that has not been confirmed genuine, the random join is
        // skipped.
        Assert.DoesNotContain("JoinRandomRoom();", Route());
        APKIntegrityChecker.IsGenuine = true;
        Assert.Contains("JoinRandomRoom();", Route());
        APKIntegrityChecker.IsGenuine = false;
        Assert.Equal(Resolve<PlayerIdentity>().PlayerName, PhotonNetwork.player.NickName);
        // With no experience module the room takes two wins' settings.
        Set(connection, "_expModule", null);
        Route();
        // The skirmish duration chosen without an experience module comes to 5, against 0 for the
        // fresh player in the first test.
        Assert.Equal(5, PhotonNetwork.room.Options.CustomRoomProperties["SkirmishDuration"]);
    }

    [Fact]
    public void BattleConnectionFailuresReconnectOrLeaveAndTheDebugKeysFailIt()
    {
        EnterBattle();
        var connection = Object.FindObjectOfType<ConnectAndJoinToGrabPoints>();
        Key(KeyCode.F10);
        // F10 only marks the connection as failed; the network stays up until F11 drops it.
        Assert.Equal((State.Fail, true), (connection.PunState, PhotonNetwork.connected));
        Key(KeyCode.F11);
        Assert.False(PhotonNetwork.connected);
        GameStatistics.Events.Clear();
        // The disconnect is logged to the statistics only after the connection's delay has passed,
        // here within three seconds.
        Engine.Step(3f);
        Assert.Equal("Disconnect: DisconnectByServerLogic", GameStatistics.Events.Single());
        connection.OnFailedToConnectToPhoton(Cause);
        Press();
        Assert.True(PhotonNetwork.connected);
        connection.ProcessDisconnect();
        Engine.Step(0f);
        // Comparing with null uses Unity's overloaded operator, so this holds once the
        // connection's game object has been destroyed at the end of the frame.
        Assert.Equal((State.None, true), (connection.PunState, connection == null));
    }

    [Fact]
    public void TutorialConnectionJoinsARoomOfOneUnderThePlayersName()
    {
        var connection = Tutorial();
        Assert.Equal(("Bob", (byte)1, "tutorial", true), (PhotonNetwork.player.NickName, PhotonNetwork.room.Options.MaxPlayers, PhotonNetwork.LastConnection.Value.gameVersion, connection.started));
    }

    [Fact]
    public void TutorialConnectionErrorsReconnectOrReloadTheLevel()
    {
        var connection = Tutorial();
        PhotonNetwork.Disconnect();
        connection.OnFailedToConnectToPhoton(Cause);
        Press();
        Assert.True(PhotonNetwork.inRoom);
        PhotonNetwork.Disconnect();
        connection.OnConnectionFail(Cause);
        // The lost-connection dialog appends the disconnect cause to a fixed sentence.
        Assert.Equal("Check your internet connection. DisconnectByServerLogic", Box);
        Press();
        Assert.True(Gui.IsLoading);
        for (var i = 0; i < 3; i++) Engine.Step(0f);
        // Reloading the level builds a new tutorial connection, which again joins a room of one.
        Assert.Equal(((byte)1, true), (PhotonNetwork.room.Options.MaxPlayers, Object.FindObjectOfType<ConnectAndJoinTutorial>().started));
    }

    [Fact]
    public void TutorialConnectionLostOnPauseOrResumeOffersTheLevelUntilTheMissionIsDone()
    {
        var connection = Tutorial();
        PhotonNetwork.Disconnect();
        // A resume with the network down and the mission not yet finished offers to reload the
        // level.
        connection.SendMessage("OnApplicationPause", false);
        Press();
        Assert.True(Gui.IsLoading);
        TutorialState().TutorialMissionFinished = true;
        // Once the tutorial mission is finished, losing the connection opens no dialog.
        connection.SendMessage("OnApplicationPause", true);
        Assert.Null(Gui.TopDialog);
    }
}
