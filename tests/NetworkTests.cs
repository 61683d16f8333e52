/*
 * Drives the game's networking code through the scene test harness. Each test boots the boot
 * scene, and adds the battle scene when it needs the network clock. It joins a room when networked
 * calls need one, then steps the engine and checks what the components sent, rendered, drew or
 * switched. Boot must come before LoadBattle, and JoinRoom must come before code that raises
 * events. Server messages reach the code through ServerSend, and the scoreboard tests all read one
 * three-unit state. Static settings such as ServerTimeOffset, fixedDeltaTime and the player's team
 * property are set by each test that relies on them.
 */
using System.Linq;
using DesertWars;
using MessagePack;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game server's messages, the scoreboard, the network clock and bodies, pickups, the spawned car, the debug overlays and
// the team materials, on the offline Photon stand-in.
public class NetworkTests : SceneTest
{
    /// <summary>
    /// Loads the boot scene, whose container later tests resolve services from, and advances one
    /// zero-length step so the load takes effect before the test goes on.
    /// </summary>
    static void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
    }

    static void LoadBattle()
    {
        Boot();
        // Additive, so the boot scene and its container stay loaded under the battle level.
        SceneManager.LoadScene(BattleScene.Name, LoadSceneMode.Additive);
        Engine.Step(0f);
    }

    /// <summary>
    /// Gives PhotonNetwork a player in a room; tests that raise events or read room state call this
    /// first.
    /// </summary>
    static void JoinRoom()
    {
        PhotonNetwork.ConnectToMaster("localhost", 5055, "YOUR_PHOTON_APP_ID", "1.0");
        PhotonNetwork.CreateRoom(null, new RoomOptions(), null);
    }

    static PhotonView View(string name, int viewId, int ownerId, params System.Type[] scripts)
    {
        // PhotonView is put ahead of the requested scripts so it is on the object before they are
        // added; scripts may be empty for a bare view.
        var view = new GameObject(name, scripts.Prepend(typeof(PhotonView)).ToArray()).GetComponent<PhotonView>();
        view.viewID = viewId;
        // An ownerId of 0 marks a scene object, which the overlay test shows as "scene mine".
        view.ownerId = ownerId;
        return view;
    }

    // The boot's scoreboard, in a room where the local player is on Alpha.
    static ScoreboardStateHolder Scoreboard()
    {
        Boot();
        JoinRoom();
        // Set after joining so the player's own team, and so PlayerTeamStates, resolves to Alpha.
        PhotonNetwork.player.CustomProperties[TeamExtensions.TeamProperty] = Team.Alpha;
        return ContainerHolder.Container.Resolve<ScoreboardStateHolder>();
    }

    // The game server's scoreboard: units 1 and 3 of Alpha, 2 of Beta.
    static void SendScoreboard(int alphaScore, int betaScore)
    {
        // Alpha totals 3 + 5 = 8 kills and 4 + 1 = 5 items; Beta's only unit has 1 kill and no
        // items.
        var state = new ScoreboardState
        {
            AlphaScore = alphaScore, BetaScore = betaScore, Players =
            {
                new ScoreboardPlayerState { UnitId = 1, Team = Team.Alpha, Kills = 3, Deaths = 2, Items = { 11, 12, 13, 14 } },
                new ScoreboardPlayerState { UnitId = 2, Team = Team.Beta, Kills = 1 },
                new ScoreboardPlayerState { UnitId = 3, Team = Team.Alpha, Kills = 5, Items = { 15 } }
            }
        };
        ServerSend(new DesertWarsServerMessage { ScoreboardState = state });
    }

    /// <summary>
    /// The client message goes out as one reliable event under the client code, carrying the
    /// MessagePack bytes. A server reply sent under the client code is ignored, and only the server
    /// code reaches OnServerMessage.
    /// </summary>
    [Fact]
    public void ServerInterfaceRaisesClientMessagesAndDeliversServerMessages()
    {
        Boot();
        JoinRoom();
        var message = new DesertWarsClientMessage { RegisterDeath = new RegisterDeath { KillerId = 1001, VictimId = 2001 } };
        PhotonServerInterface.SendMessageToServer(message);
        var raised = Assert.Single(PhotonNetwork.Raised);
        Assert.Equal((PhotonServerInterface.PhotonClientMessageID, true), (raised.eventCode, raised.sendReliable));
        Assert.Equal(MessagePackSerializer.Serialize(message), raised.content);

        DesertWarsServerMessage received = null;
        ContainerHolder.Container.Resolve<PhotonServerInterface>().OnServerMessage += m => received = m;
        var reply = MessagePackSerializer.Serialize(new DesertWarsServerMessage { ScoreboardState = new ScoreboardState { AlphaScore = 4 } });
        PhotonNetwork.ServerSend(PhotonServerInterface.PhotonClientMessageID, reply);
        Assert.Null(received);
        PhotonNetwork.ServerSend(PhotonServerInterface.PhotonServerMessageID, reply);
        Assert.Equal(4, received.ScoreboardState.AlphaScore);
    }

    /// <summary>
    /// Before any state every figure is zero and an unknown unit's team is None. Team scores depend
    /// on the static GameModePicker.GameMode, so the test sets it before each read.
    /// </summary>
    [Fact]
    public void ScoreboardKeepsTheLatestStateWithUnitAndTeamFigures()
    {
        var holder = Scoreboard();
        Assert.Equal((0, 0, Team.None, 0), (holder.PlayersCount, holder.GetFrags(1), holder.GetTeam(1), holder.GetTeamFrags(Team.Alpha)));

        SendScoreboard(10, 7);
        // The team arrays end in nulls, so TakeWhile stops at the first empty slot.
        Assert.Equal(new[] { 1, 3 }, holder.PlayerTeamStates.TakeWhile(s => s != null).Select(s => s.UnitId));
        Assert.Equal(new[] { 2 }, holder.EnemyTeamStates.TakeWhile(s => s != null).Select(s => s.UnitId));
        Assert.Equal((3, 3, 2, 4, Team.Alpha, 0), (holder.PlayersCount, holder.GetFrags(1), holder.GetDeaths(1), holder.GetScore(1), holder.GetTeam(1), holder.GetFrags(99)));
        GameModePicker.GameMode = GameMode.TeamDeathmatch;
        // In TeamDeathmatch the team score equals its frags, 3 + 5 = 8, and the items count is 4 +
        // 1 = 5.
        Assert.Equal((8, 8, 5), (holder.GetTeamFrags(Team.Alpha), holder.GetTeamScore(Team.Alpha), holder.GetTeamItemsCount(Team.Alpha)));
        GameModePicker.GameMode = GameMode.GrabPoints;
        // In GrabPoints Alpha's team score is 5, the same as its items count rather than its
        // frags.
        Assert.Equal(5, holder.GetTeamScore(Team.Alpha));

        var updates = 0;
        holder.OnUpdateState += () => updates++;
        // A server message with no scoreboard state raises no update and leaves the last state's
        // three players.
        ServerSend(new DesertWarsServerMessage());
        Assert.Equal((0, 3), (updates, holder.PlayersCount));
    }

    /// <summary>
    /// Unit 3 leads Alpha with 5 kills to 3, and unit 2 leads Beta as its only member. Unit 1 leads
    /// pickups with 4 items to 1. Unit 2 is not flagged for pickups although it is Beta's only
    /// member, since it has none.
    /// </summary>
    [Fact]
    public void ScoreboardFlagsTheBestInTeamAndTheWinner()
    {
        var holder = Scoreboard();
        SendScoreboard(10, 7);
        Assert.Equal((true, false, true), (holder.IsMostFrags(3), holder.IsMostFrags(1), holder.IsMostFrags(2)));
        Assert.Equal((true, false, false), (holder.IsMostPickups(1), holder.IsMostPickups(3), holder.IsMostPickups(2)));
        Assert.True(holder.IsPlayerTeamWon());
        // A 7 to 7 draw does not count as a win for the player's team.
        SendScoreboard(7, 7);
        Assert.False(holder.IsPlayerTeamWon());
    }

    /// <summary>
    /// With the offset at 100, half a second of play reads 100.5. A new offset is not picked up at
    /// once, only on the next fixed step, after which the timer matches PhotonNetwork.time.
    /// </summary>
    [Fact]
    public void NetworkTimerFollowsTheServerClockAndResyncs()
    {
        LoadBattle();
        PhotonNetwork.ServerTimeOffset = 100;
        Engine.Step(0f);
        var timer = GameObject.FindGameObjectWithTag("PhotonScripts").GetComponent<NetworkTimer>();
        Engine.Step(0.5f);
        Assert.Equal(100.5, timer.time, 3);

        PhotonNetwork.ServerTimeOffset = 102;
        Assert.Equal(100.5, timer.time, 3);
        Engine.Step(Time.fixedDeltaTime);
        Assert.Equal(PhotonNetwork.time, timer.time, 3);
    }

    // The battle level and a room, the server's clock at 100 s, and no fixed step until the test sets one.
    static void RoomWithServerClockAt100()
    {
        LoadBattle();
        Time.fixedDeltaTime = 1f;
        PhotonNetwork.ServerTimeOffset = 100;
        Engine.Step(0f);
    }

    static NetworkRigidbody Body(string name, int viewId, int ownerId) => View(name, viewId, ownerId, typeof(Rigidbody), typeof(NetworkRigidbody)).GetComponent<NetworkRigidbody>();

    /// <summary>
    /// The local body writes position, velocity, rotation, angular velocity, its network time and a
    /// trailing 0f. The remote body reads those same values back in order.
    /// </summary>
    [Fact]
    public void NetworkRigidbodySendsItsStateAndRendersRemoteStates022SecondsBehind()
    {
        RoomWithServerClockAt100();
        var mine = Body("Car", 1001, 1);
        var remote = Body("Remote", 2001, 2);
        // Two writing streams record the body's state before and after it moves to x = 1, a tenth
        // of a second apart.
        var sent = new[] { new PhotonStream(true, null), new PhotonStream(true, null) };
        mine.OnPhotonSerializeView(sent[0], default);
        Engine.Step(0.1f);
        mine.transform.position = new Vector3(1, 0, 0);
        mine.OnPhotonSerializeView(sent[1], default);
        var values = sent[1].ToArray();
        Assert.Equal(new object[] { new Vector3(1, 0, 0), Vector3.zero, Quaternion.identity, Vector3.zero }, values.Take(4));
        Assert.Equal(100.1, (double)values[4], 4);
        Assert.Equal(0f, values[5]);

        // Each recorded stream is replayed as a reading stream, oldest first, so the remote body
        // holds both states.
        foreach (var stream in sent) remote.OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), default);
        Time.fixedDeltaTime = 0.27f;
        Engine.Step(0.17f);
        Assert.Equal(0.05f, remote.transform.position.x, 4);
    }

    /// <summary>
    /// Both bodies get one state at server time 100 with velocity 10 along x. Only the turning body
    /// has a nonzero y spin of PI, so only its heading changes.
    /// </summary>
    [Fact]
    public void NetworkRigidbodyExtrapolatesFromTheNewestStateInDegrees()
    {
        RoomWithServerClockAt100();
        var turning = Body("Turning", 2001, 2);
        var straight = Body("Straight", 2002, 2);
        foreach (var (body, spin) in new[] { (turning, Mathf.PI), (straight, 0f) })
        {
            // Kinematic, so the bodies are moved only by the component and not by physics.
            body.GetComponent<Rigidbody>().isKinematic = true;
            body.OnPhotonSerializeView(new PhotonStream(false, new object[] { Vector3.zero, new Vector3(10, 0, 0), Quaternion.identity, new Vector3(0, spin, 0), 100.0, 0f }), default);
        }
        Time.fixedDeltaTime = 0.5f;
        Engine.Step(0.5f);
        Assert.Equal(0.5f, turning.transform.position.x, 3);
        Assert.Equal(9f, turning.transform.eulerAngles.y, 2);
        // Zero angular velocity leaves the rotation exactly at identity.
        Assert.Equal(Quaternion.identity, straight.transform.rotation);
        // A second after the state, the car is drawn no more than half a second past it.
        Engine.Step(0.5f);
        Assert.Equal(0.95f, turning.transform.position.x, 3);
    }

    /// <summary>
    /// The item belongs to the scene (owner 0). The collision and the explicit Pickup call each try
    /// to take it, and SentPickup records the request.
    /// </summary>
    [Fact]
    public void PickupIsRequestedOnceThenHiddenAndRespawnedOnTime()
    {
        JoinRoom();
        var item = View("Pickup", 5, 0, typeof(PickupItemSimple)).GetComponent<PickupItemSimple>();
        item.PickupOnCollide = true;
        var car = View("Car", 1001, 1, typeof(Collider));
        item.SendMessage("OnTriggerEnter", car.GetComponent<Collider>());
        item.Pickup();
        Assert.True(item.SentPickup);

        Engine.Step(0.3f);
        Assert.Equal((false, false), (item.gameObject.activeSelf, item.SentPickup));
        // 0.3 + 1.65 = 1.95 s after the pickup the item is still hidden, and by 2.05 s it is back.
        Engine.Step(1.65f);
        Assert.False(item.gameObject.activeSelf);
        Engine.Step(0.1f);
        Assert.True(item.gameObject.activeSelf);
    }

    /// <summary>
    /// Two zero-length steps pass before the car exists. It spawns at (0, 0, -40) on Alpha as a
    /// Buggy with view 1001, and its unit's registered name is the local player's nickname.
    /// </summary>
    [Fact]
    public void PlayerSpawnsItsNetworkedCar()
    {
        EnterBattle();
        new GameObject("Player", typeof(Player));
        Engine.Step(0f);
        Engine.Step(0f);
        var car = CarScript.Player;
        Assert.Equal((new Vector3(0f, 0f, -40f), Team.Alpha, CarType.Buggy, 1001, PhotonNetwork.player.NickName),
            (car.transform.position, car.Team, car.CarType, car.photonView.viewID, ContainerHolder.Container.Resolve<NamesHolderRegistry>().GetUnitName(car.UnitId)));
    }

    [Fact]
    public void PointedAtObjectShowsItsViewIdAtTheCursor()
    {
        new GameObject("Info", typeof(PointedAtGameObjectInfo));
        Input.SetMousePosition(new Vector3(100, 200));
        InputToEvent.goPointedAt = View("Car", 2001, 2).gameObject;
        Engine.Step(0f);
        // The mouse sits at (100, 200), and the label's x of 105 lies 5 pixels right of it. An
        // owned view prints its owner's number.
        Assert.Equal((new Rect(105, 865, 300, 30), "ViewID 2001 owner: 2"), Assert.Single(GUI.Labels));
        // A view with owner 0 prints "scene mine" in place of an owner.
        InputToEvent.goPointedAt = View("Crate", 5, 0).gameObject;
        Engine.Step(0f);
        Assert.Equal("ViewID 5 scene mine", Assert.Single(GUI.Labels).text);
    }

    /// <summary>
    /// While connecting, two labels share one rect, the first with trailing dots after a second.
    /// Once joined, the dots are gone, the status reads Joined and the component has disabled
    /// itself.
    /// </summary>
    [Fact]
    public void ConnectingOverlayShowsTheStatusUntilInRoom()
    {
        var status = new GameObject("Status").AddComponent<ShowStatusWhenConnecting>();
        status.Skin = new GUISkin { customStyles = new[] { new GUIStyle() } };
        Engine.Step(1f);
        Assert.Equal(new[] { (new Rect(760, 490, 400, 100), "Connecting . . ."), (new Rect(760, 490, 400, 100), "Status: PeerCreated") }, GUI.Labels);

        JoinRoom();
        Engine.Step(0.4f);
        Assert.Equal(new[] { "Connecting", "Status: Joined" }, GUI.Labels.Select(label => label.text));
        Assert.False(status.enabled);
    }

    [Fact]
    public void SpawnPointGizmosAreColouredByTeamAndType()
    {
        var spawn = new GameObject("Spawn").AddComponent<SpawnPoint>();
        spawn.Team = Team.Alpha;
        spawn.SendMessage("OnDrawGizmos");
        Assert.Equal(Color.yellow, Gizmos.color);
        spawn.Team = Team.Beta;
        spawn.SendMessage("OnDrawGizmos");
        Assert.Equal(Color.blue, Gizmos.color);

        var cube = new GameObject("Cube").AddComponent<CubeSpawnPoint>();
        cube.SendMessage("OnDrawGizmos");
        // A cube spawn point draws green at alpha 0.65 by default and blue for RedBox.
        Assert.Equal(new Color(0, 1, 0, 0.65f), Gizmos.color);
        cube.type = PickableType.RedBox;
        cube.SendMessage("OnDrawGizmos");
        Assert.Equal(new Color(0, 0, 1, 0.65f), Gizmos.color);
    }

    /// <summary>
    /// Field names paired with the values that BootScene.Add assigns. The object's own team is
    /// always Alpha, so the local player's team decides between ally and enemy.
    /// </summary>
    static object[] TeamMaterials(Renderer renderer) => new object[] { "_allyMaterial", new Material((Shader)null) { name = "Ally" },
        "_enemyMaterial", new Material((Shader)null) { name = "Enemy" }, "_renderer", renderer, "_team", Team.Alpha };

    [Fact]
    public void TeamMaterialSwitchesBetweenAllyAndEnemy()
    {
        PhotonNetwork.player.CustomProperties[TeamExtensions.TeamProperty] = Team.Alpha;
        var renderer = new GameObject("Wall").AddComponent<MeshRenderer>();
        BootScene.Add<SwitchMaterial>("WallTint", TeamMaterials(renderer));
        Engine.Step(0f);
        Engine.Step(1f);
        // "(Clone)" shows the renderer gets a copy of the ally material, not the asset itself.
        Assert.Equal("Ally(Clone)", renderer.sharedMaterial.name);
        // A team change is picked up on a later step without recreating the component.
        PhotonNetwork.player.CustomProperties[TeamExtensions.TeamProperty] = Team.Beta;
        Engine.Step(1f);
        Assert.Equal("Enemy(Clone)", renderer.sharedMaterial.name);
    }

    /// <summary>
    /// The local player is on Beta against the Alpha field, so both the renderer and
    /// ForceFieldMobile take the same enemy copy. The camera at z = 15 lies 5 units past the
    /// bubble's radius of 10, and at that distance opacity reads 0.2625 and the vertex multiplier
    /// 3.25.
    /// </summary>
    [Fact]
    public void ForceFieldTakesTheTeamMaterialAndFadesWithCameraDistance()
    {
        PhotonNetwork.player.CustomProperties[TeamExtensions.TeamProperty] = Team.Beta;
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0, 0, 15);
        var renderer = new GameObject("Bubble").AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material((Shader)null) { name = "Bubble" };
        var mobile = renderer.gameObject.AddComponent<ForceFieldMobile>();
        BootScene.Add<SwitchForceFieldMaterial>("ForceField", TeamMaterials(renderer).Concat(new object[] { "_forcefieldMobile", mobile, "bubleRadius", 10f }).ToArray());
        Engine.Step(0f);
        Engine.Step(1f);
        Engine.Step(0f);
        Assert.Equal(("Enemy(Clone)", "Enemy(Clone)"), (renderer.sharedMaterial.name, mobile.mat.name));
        Assert.Equal((0.2625f, 3.25f), (renderer.sharedMaterial.GetFloat("_Opacity"), renderer.sharedMaterial.GetFloat("_VertexColorMultiplier")));
    }
}
