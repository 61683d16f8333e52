using System.Linq;
using AlteDex;
using DesertWars;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using Xunit;

// Ramming and its effects, the in-air stabiliser, the falloff zone, the spawn areas' force fields, the bots' statistics and the
// boxes a dying car drops, in a battle on the offline Photon stand-in with the local player on Alpha.
public class CombatTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    // The player's Buggy (1000 hit points, ram coefficient 1) in a started match, the HUD shown; no ground holds the cars, so the
    // level has no gravity.
    static CarScript Battle(GameMode mode = GameMode.TeamDeathmatch)
    {
        GameModePicker.GameMode = mode;
        EnterBattle();
        Resolve<HUD>().gameObject.SetActive(true);
        Physics.gravity = Vector3.zero;
        var player = SpawnCar("Buggy", Team.Alpha);
        Engine.Step(0f);
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0f);
        return player;
    }

    static CarScript Bot(Team team = Team.Beta, int spawnPoint = 0, string carId = "Buggy")
    {
        var bot = SpawnCar(carId, team, spawnPoint, true);
        Engine.Step(0f);
        return bot;
    }

    // The car drives ahead at each speed for a physics step, then meets the other, standing car: its front trigger touches the
    // other's hit box and the host reports the contact on the car's front.
    static void Ram(CarScript car, CarScript other, params float[] speeds)
    {
        foreach (var speed in speeds)
        {
            car.GetComponent<Rigidbody>().velocity = car.transform.forward * speed;
            Engine.Step(0.02f);
        }
        car.CollisionChecker.Front.SendMessage("OnTriggerStay", other.damageable.hitBox);
        car.SendMessage("OnCollisionEnter", new Collision
        {
            contacts = new[] { new ContactPoint { point = car.transform.position + car.transform.forward * 2f, normal = -car.transform.forward } },
            relativeVelocity = -car.transform.forward * speeds.Last(), rigidbody = other.GetComponent<Rigidbody>()
        });
    }

    // A hit is sent once it has gathered for 0.05 s, and arrives on the next frame.
    static void Deliver()
    {
        for (int i = 0; i < 3; i++) Engine.Step(0.05f);
    }

    // The pool's copies of the effect that are out.
    static Transform[] Spawned(string effect) => F3DPoolManager.Pools["GeneratedPool"].GetComponentsInChildren<Transform>()
        .Where(t => t.name == effect + "(Clone)").ToArray();

    // Another player's car, owned by actor 2.
    static CarScript Remote(Team team, int spawnPoint)
    {
        var car = SpawnCar("Buggy", team, spawnPoint);
        car.PhotonView.ownerId = 2;
        Engine.Step(0f);
        return car;
    }

    // A box as its prefab holds it, on the network, picked up: off.
    static PickupItem Box(int viewId)
    {
        var go = new GameObject("Box", typeof(Rigidbody), typeof(PhotonView));
        go.GetComponent<PhotonView>().viewID = viewId;
        go.SetActive(false);
        var box = BootScene.Parts(go.AddComponent<PickupItem>(), "_trigger", typeof(GameObject), "_model", typeof(GameObject));
        Set(box, "_pickableType", PickableType.BlueBox);
        go.SetActive(true);
        go.SetActive(false);
        return box;
    }

    // The game server's scoreboard: the unit carries the items.
    static void Carries(int unitId, params int[] items) => SendScoreboard(new ScoreboardPlayerState { UnitId = unitId, Items = items.ToList() });

    // The ram counts the speed of two physics steps back: 30 m/s at 1000 / 200 hit points each; 30 of the 40 closing is a ram strike.
    [Fact]
    public void VelocityHistoryAndRammingDamage()
    {
        var player = Battle();
        var bot = Bot();
        Ram(player, bot, 30f, 40f);
        Deliver();
        Assert.Equal((850f, 1), (bot.damageable.hitpoints, Resolve<BattleResultsCollector>().BattleResult.RamStrikes));
    }

    // At 15 m/s, half of 30: a burst of 12 to 25 pieces facing the camera's aim 6.5 units up, and the slow motion for 4 s.
    [Fact]
    public void ImpactFeedbackDebrisAndDebug()
    {
        var player = Battle();
        var bot = Bot(carId: "Jeep");
        Set(player.GetComponent<CarCollisionScript>(), "_debugCollisions", true);
        Ram(player, bot, 15f, 15f);
        var debris = Spawned("BuggyDebris").Single();
        var burst = debris.GetComponent<ParticleSystem>().emission.GetBurst(0);
        var aim = player.CameraController.transform.position + Vector3.up * 6.5f - debris.position;
        Assert.Equal((12, 25, 0f), (burst.minCount, burst.maxCount, Vector3.Angle(aim, debris.forward)));
        Assert.Equal((1, 1, 0.2f), (Spawned("JeepDebris").Length, Spawned("Sparks").Length, Time.timeScale));
        Engine.Step(0f);
        Assert.NotEqual(Vector3.zero, CameraShake.instance.transform.localPosition);
        Engine.Step(4f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void OnLowQualityARamOnlyStartsTheCooldown()
    {
        var player = Battle();
        var bot = Bot();
        Resolve<QualitySettingsManager>().SetQualityByUserChoice(QualityLevel.Low);
        Ram(player, bot, 30f, 30f);
        Ram(player, bot, 30f, 30f);
        Deliver();
        Assert.Equal((850f, 0), (bot.damageable.hitpoints, Spawned("BuggyDebris").Length));
    }

    // Tilted 10 degrees: a torque of 2 x 10 for a step; the Buggy falls at 0.2 g until its wheels touch the ground.
    [Fact]
    public void FlightStabilizerLevelsAndLightensAFlyingCar()
    {
        var player = Battle();
        var body = player.GetComponent<Rigidbody>();
        Physics.gravity = new Vector3(0f, -10f, 0f);
        player.transform.rotation = Quaternion.Euler(-10f, 0f, 0f);
        Engine.Step(0.02f);
        Assert.Equal((0.4f, -0.04f), (Mathf.Round(body.angularVelocity.x * 1000f) / 1000f, Mathf.Round(body.velocity.y * 1000f) / 1000f));
        foreach (var wheel in player.GetComponentsInChildren<WheelCollider>()) wheel.isGrounded = true;
        body.velocity = Vector3.zero;
        Engine.Step(0.02f);
        Assert.Equal(-0.2f, body.velocity.y, 4);
    }

    [Fact]
    public void FalloffResetsAFallenOwnCar()
    {
        var player = Battle();
        var remote = Remote(Team.Beta, 1);
        player.GetComponent<CarRestoreScript>().StorePosition(new Vector3(5f, 0f, 5f), Quaternion.identity);
        foreach (var car in new[] { player, remote })
        {
            car.transform.position = new Vector3(0f, -60f, 0f);
            Object.FindObjectOfType<FalloffScript>().SendMessage("OnTriggerEnter", car.damageable.hitBox);
        }
        Assert.Equal((new Vector3(5f, 1.6f, 5f), -60f), (player.transform.position, remote.transform.position.y));
    }

    [Fact]
    public void UnblockLetsAnEnteringCarThroughTheForceField()
    {
        var player = Battle();
        var field = GameObject.Find("ForceField").GetComponent<Collider>();
        var area = GameObject.Find("SpawnArea");
        player.LeavedFromForceField = true;
        area.SendMessage("OnTriggerEnter", player.CollisionChecker.Front.GetComponent<Collider>());
        Assert.True(player.LeavedFromForceField);
        area.SendMessage("OnTriggerEnter", player.damageable.hitBox);
        Assert.False(player.LeavedFromForceField);
        Assert.All(player.GetComponentsInChildren<Collider>(), c => Assert.Contains((c, field), Physics.Ignored));
    }

    [Fact]
    public void BlockReArmsTheForceFieldWhenACarLeaves()
    {
        var player = Battle();
        var field = GameObject.Find("ForceField").GetComponent<Collider>();
        var area = GameObject.Find("SpawnArea");
        area.SendMessage("OnTriggerEnter", player.damageable.hitBox);
        area.SendMessage("OnTriggerExit", player.CollisionChecker.Front.GetComponent<Collider>());
        Assert.False(player.LeavedFromForceField);
        area.SendMessage("OnTriggerExit", player.damageable.hitBox);
        Assert.True(player.LeavedFromForceField);
        Assert.DoesNotContain(Physics.Ignored, pair => pair.Item2 == field);
    }

    // An enemy player without a bot's mind comes first in the list of cars; the ally bot targets the enemy bot.
    [Fact]
    public void BotStatisticsTimesBotsTargetingThePlayerAndLogsItAsJson()
    {
        Battle();
        Remote(Team.Beta, 1);
        var bot = Bot();
        Bot(Team.Alpha, 1);
        for (int i = 0; i < 4; i++) Engine.Step(0.25f);
        var log = Log(() =>
        {
            Object.Destroy(Object.FindObjectOfType<BotStatistics>().gameObject);
            Engine.Step(0f);
        });
        Assert.Contains("BotStatistics: {\"" + bot.name + "\":1.0}", log);
    }

    [Fact]
    public void CarriedPickupsAreDroppedOnDeathOrDestroy()
    {
        var player = Battle(GameMode.GrabPoints);
        var bot = Bot();
        var boxes = new[] { Box(7), Box(8) };
        Carries(bot.UnitId, 7, 8);
        bot.damageable.RegisterDeath(player.ViewId, bot.ViewId);
        Engine.Step(0f);
        var offsets = boxes.Select(box => box.transform.position - bot.transform.position - Vector3.up);
        Assert.All(offsets, offset => Assert.Equal((0f, 0.5f), (offset.y, Mathf.Round(offset.magnitude * 1000f) / 1000f)));
        var remote = Remote(Team.Beta, 1);
        var box3 = Box(9);
        Carries(remote.UnitId, 9);
        Object.Destroy(remote.gameObject);
        Engine.Step(0f);
        Engine.Step(0f);
        Assert.Equal((true, 2), (box3.gameObject.activeSelf, Resolve<BattleResultsCollector>().BattleResult.BoxesSmashed));
        // With the player's car gone, a car still dies.
        Object.Destroy(player.gameObject);
        Engine.Step(0f);
        var last = Bot();
        last.damageable.RegisterDeath(bot.ViewId, last.ViewId);
    }
}
