/*
 * Drives the tutorial mission on the battle level for a newly booted player. Each stage is checked
 * through the hint names, the waypoint rings, the bot and the time scale. Begin boots and runs
 * thirty 0.1 s steps with a 60 s fixed step. Drive builds on Begin: it holds the accelerator and
 * left buttons, then enters the three rings by sending OnTriggerEnter with the player's hit box,
 * so the later tests start at the enemy stage.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using EVP;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

// The tutorial mission on the battle level: its room, the rings, the enemy, and the return to the menu.
public class TutorialTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static Gui Gui => Resolve<Gui>();
    static Transform Hud => Gui.Get<HUD>().transform;
    /// <summary>
    /// Returns the first root object in the active scene whose CarScript has IsBot set. Because it
    /// searches on every read, it gives null once the bot is gone.
    /// </summary>
    static CarScript Bot => SceneManager.GetActiveScene().GetRootGameObjects().Select(go => go.GetComponent<CarScript>()).FirstOrDefault(car => car != null && car.IsBot);
    static GameObject Ring(int i) => GameObject.Find("Waypoints").transform.GetChild(i).gameObject;
    /// <summary>
    /// Joins the names of every transform under the tutorial HUD except the HUD itself, separated
    /// by commas. An empty string means no hint is shown.
    /// </summary>
    static string Hints => string.Join(",", Gui.Get<TutorialMissionHud>().GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name));
    /// <summary>
    /// Sends only a pointer down, and no test ever sends the pointer up, so the button stays held.
    /// </summary>
    static void Press(string button) => Hud.Find("movementButtons/" + button).GetComponent<AxisTouchButton>().OnPointerDown(new PointerEventData(EventSystem.current));
    static void Steps(int count) { for (var i = 0; i < count; i++) Engine.Step(0.1f); }

    // A new player's boot: the level loaded in tutorial mode, the player's first hint shown.
    static void Begin()
    {
        BootNewPlayer();
        Time.fixedDeltaTime = 60f;
        Steps(30);
    }

    // The three rings driven through, both buttons pressed at the start.
    static void Drive()
    {
        Begin();
        Press("Accelerator");
        Press("Left");
        for (var i = 0; i < 4; i++) Steps(1);
        // The step sits in the loop's iterator, so one step runs after each ring is entered and
        // before the next ring.
        for (var i = 0; i < 3; i++, Steps(1)) Ring(i).SendMessage("OnTriggerEnter", CarScript.Player.damageable.hitBox);
    }

    [Fact]
    public void ANewPlayerWhoSkipsTheTutorialBootsToTheMenu()
    {
        // The config resource is replaced by a copy with SkipTutorial set to true, and it must be
        // registered before the boot reads it.
        Engine.RegisterResource("Config", new TextAsset(Resources.Load<TextAsset>("Config").text.Replace("\"SkipTutorial\": false", "\"SkipTutorial\": true")));
        BootNewPlayer();
        Engine.Step(0f);
        Assert.Equal(("Main", GameMode.TeamDeathmatch, true), (SceneManager.GetActiveScene().name, GameModePicker.GameMode, Gui.Get<MainMenuScreen>().gameObject.activeSelf));
    }

    [Fact]
    public void SetupAndDrivingLesson()
    {
        Begin();
        var player = CarScript.Player;
        // The tutorial room allows one player, and loading has finished within the 30 steps.
        Assert.Equal((BattleScene.Name, GameMode.TutorialMission, (byte)1, false), (SceneManager.GetActiveScene().name, GameModePicker.GameMode, PhotonNetwork.room.Options.MaxPlayers, Gui.IsLoading));
        // The player starts at the origin. The bot is named Enemy, and its brain and path are both
        // off, so it does not drive.
        Assert.Equal((Vector3.zero, "Enemy", false, false), (player.transform.position, Resolve<NamesHolderRegistry>().GetUnitName(Bot.UnitId), Bot.GetComponent<BotBrain>().enabled,
            Bot.GetComponent<VehiclePath>().enabled));
        // Only the first ring is active and the first hint shows. Bubble0 is absent until the
        // mission is finished.
        Assert.Equal(("pointer,Step0", true, false, null), (Hints, Ring(0).activeSelf, Ring(1).activeSelf, GameObject.Find("TutorialMission/Bubble0")));
        Press("Accelerator");
        Steps(1);
        Assert.Equal(("", true), (Hints, player.GetComponent<VehicleStandardInput>().enabled));

        Ring(0).SendMessage("OnTriggerEnter", player.damageable.hitBox);
        Steps(2);
        // The first ring turns itself off and opens the second. Time slows to 0.81 while the
        // left-turn hint shows, and pressing Left restores it to 1.
        Assert.Equal((false, true, "pointer,Step1", 0.81f), (Ring(0).activeSelf, Ring(1).activeSelf, Hints, Time.timeScale));
        Press("Left");
        Steps(3);
        Assert.Equal((1f, "Step2"), (Time.timeScale, Hints));
        Steps(35);
        Assert.Equal("", Hints);
        // The log is captured while the last two rings are entered, so the finished-rings stat
        // line can be checked.
        var log = Log(() => { for (var i = 1; i < 3; i++, Steps(1)) Ring(i).SendMessage("OnTriggerEnter", player.damageable.hitBox); });
        Assert.Equal((true, "Step3", true), (log.Contains("TutorialStatStep: Finished_Rings"), Hints, Bot.gameObject.activeSelf));
    }

    [Fact]
    public void EnemyRevealFightAndCompletion()
    {
        Drive();
        var camera = GameObject.FindWithTag("CameraController").GetComponent<VehicleCameraController>().smoothFollow;
        var player = CarScript.Player.GetComponent<VehicleController>();
        // Right after the rings, the camera turns to the bot's hit box with a return damping of 8
        // and the player brakes. The bot holds its handbrake and plays its pickup animation.
        Assert.Equal((Bot.damageable.hitBox.transform, 8f, true, 1f, true), (camera.secondaryTarget, camera.returnDamping, player.Brake, Bot.GetComponent<VehicleController>().handbrakeInput,
            Bot.GetComponent<Animation>().IsPlaying("botCubePickup")));
        Steps(15);
        // After 15 steps the bot is kinematic, the target area is still hidden, and the player is
        // turned toward 144 degrees.
        Assert.Equal((true, false, 144f), (Bot.GetComponent<Rigidbody>().isKinematic, TargetArea.instance.gameObject.activeInHierarchy, player.GetComponent<TutorialCarOrientation>().TargetAngle));
        Steps(20);
        Assert.Equal((true, true, false, CameraSmoothFollow.SecondaryTargetMode.SlowAndNarrow, "Step5"), (TargetArea.instance.gameObject.activeInHierarchy,
            Hud.GetComponentInChildren<Crosshair>() != null, player.Brake, camera.secondaryTargetMode, Hints));
        Steps(20);
        // The player's gun locks on the bot: it is released, and the player's fire kills it.
        Assert.Equal((false, "Step6"), (Bot.GetComponent<Rigidbody>().isKinematic, Hints));
        Steps(30);
        // After 30 more steps the bot is dead, the mission is marked finished, the tutorial quest
        // reward can be claimed, and Bubble0 exists.
        Assert.Equal((false, true, true, true), (Bot.damageable.isAlive, Resolve<TutorialModule>().TutorialMissionFinished, Resolve<DesertWarsQuestsModule>().CanClaimQuestReward("c_tutorial"),
            GameObject.Find("TutorialMission/Bubble0") != null));
    }

    [Fact]
    public void VictoryReturnToTheMenuAndCleanup()
    {
        Drive();
        // Steps until the time scale leaves 1, with a cap of 200 steps so the test cannot loop
        // forever.
        for (var i = 0; i < 200 && Time.timeScale == 1f; i++) Steps(1);
        Assert.Equal((0.85f, false, false), (Time.timeScale, Gui.Get<HUD>().gameObject.activeSelf, MasterAudio.Played.Contains("Victory")));
        Steps(5);
        // The time scale is rounded to two places because it eases down toward 0.1 between steps.
        Assert.Equal((0.1f, false), (System.MathF.Round(Time.timeScale, 2), MasterAudio.Played.Contains("Victory")));
        // The victory screen's animation has no clip, so it ends as it starts.
        Steps(1);
        Assert.Equal((1f, true, false, null, false), (Time.timeScale, MasterAudio.Played.Contains("Victory"), Gui.Get<VictoryScreen>().gameObject.activeSelf, Bot, PhotonNetwork.connected));
        Steps(20);
        // Back in Main, the tutorial HUD is gone, and showing the HUD gives the instance
        // registered in the container.
        Assert.Equal(("Main", true, null, Resolve<HUD>()), (SceneManager.GetActiveScene().name, Gui.Get<MainMenuScreen>().gameObject.activeSelf, Gui.Get<TutorialMissionHud>(), Gui.Show<HUD>()));
    }
}
