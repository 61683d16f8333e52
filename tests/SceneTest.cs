using System.IO;
using System.Linq;
using System.Reflection;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using MessagePack;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine and a fresh container, and builds its objects as the scene loader does:
// the serialized fields are set by name before the object wakes.
public abstract class SceneTest
{
    protected SceneTest()
    {
        Engine.Reset();
        ContainerHolder.Container = new Container();
        GameModePicker.GameMode = GameMode.TeamDeathmatch;
        // A player past the tutorial mission, whom the boot takes to the menu; a new player's test removes it for the shipped profile.
        Engine.RegisterResource("UserProfile", new TextAsset(Resources.Load<TextAsset>("UserProfile").text.Replace("\"Tutorial\": { }", "\"Tutorial\": { \"TutorialMissionFinished\": true }")));
    }

    // What the step writes to the log.
    protected static string Log(System.Action step)
    {
        var stdout = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        step();
        System.Console.SetOut(stdout);
        return log.ToString();
    }

    // The tutorial's progress, as a saved profile holds it.
    protected static TutorialModule.ModuleState TutorialState() => (TutorialModule.ModuleState)typeof(TutorialModule)
        .GetProperty("State", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ContainerHolder.Container.Resolve<TutorialModule>());

    // Built as the scene loader builds the boot scene.
    protected static T Make<T>(string name, params object[] fields) where T : Component => BootScene.Add<T>(name, fields);

    protected static void Set(object target, string field, object value) => BootScene.Set(target, field, value);

    // The shipped profile's new player, whom the boot takes into the tutorial mission.
    protected static void BootNewPlayer()
    {
        Engine.Assets.Remove("UserProfile");
        BootScene.Load();
    }

    // The boot scene, then the battle level loaded over it as Play loads it; the level's connection makes its room in the offline
    // Photon stand-in. The local player is on Alpha.
    protected static void EnterBattle()
    {
        BootScene.Load();
        Engine.Step(0f);
        ContainerHolder.Container.Resolve<LevelInitializer>().LoadLevel(BattleScene.Name);
        Engine.Step(0f);
        Engine.Step(0f);
        PhotonNetwork.player.CustomProperties[TeamExtensions.TeamProperty] = Team.Alpha;
    }

    // The game server's message, as the host plays it.
    protected static void ServerSend(DesertWarsServerMessage message) =>
        PhotonNetwork.ServerSend(PhotonServerInterface.PhotonServerMessageID, MessagePackSerializer.Serialize(message));

    protected static void SendScoreboard(params ScoreboardPlayerState[] players) => ServerSend(new DesertWarsServerMessage { ScoreboardState = new ScoreboardState { Players = players.ToList() } });

    // A car the network spawns from the "Car" prefab with its instantiation data: the car state, team, spawn point, bot flag
    // and owner's nickname. It wakes at once and starts on the next frame.
    protected static CarScript SpawnCar(string carId, Team team, int spawnPoint = 0, bool isBot = false, string weaponId = "Vulcan")
    {
        var state = new CarState { CarId = carId, UpgradeId = carId + "_0", MainWeaponId = weaponId, MainWeaponUpgradeId = weaponId + "_0" };
        var data = new object[] { MessagePackSerializer.Serialize(state), team, spawnPoint, isBot, isBot ? "BOT" : "Player" };
        return PhotonNetwork.Instantiate("Car", Vector3.zero, Quaternion.identity, 0, data).GetComponent<CarScript>();
    }
}
