/*
 * Exercises the car's battle components in a stepped scene: the body and fade, networked motion,
 * restore points, nickname, smoke, target selection and ranking, and the turret. Each test builds
 * its own match with EnterBattle or the Battle helper, spawns cars, then drives time only through
 * Engine.Step, so every timing asserted below is a sum of those steps. Remote motion and turret
 * state are fed in or read out as plain object arrays through PhotonStream, via Receive and Write.
 * Tests share static state such as CarScript.TotalDistance and the experience module, so they
 * compare against values read at the start.
 */
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using Xunit;

// The car's body, its network motion, restore points, nickname and smoke; target choice with its dispatcher and ranking,
// and the turret that aims and fires at the target.
public class TargetingTests : SceneTest
{
    // The battle once its match has started, with no gravity (the engine stand-in has no ground): the player's car on Alpha,
    // released from the start hold, at (0,0,-10) facing +z, in front of the main camera at the origin.
    static CarScript Battle()
    {
        EnterBattle();
        Physics.gravity = Vector3.zero;
        var player = SpawnCar("Buggy", Team.Alpha);
        // One step lets the spawned car start before the HUD is shown and the respawn is reported.
        Engine.Step(0.02f);
        ContainerHolder.Container.Resolve<Gui>().Show<HUD>();
        // Reporting the respawn releases the start hold. The hold-fire test calls it again for the
        // same reason after the mode prepares once more.
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0.02f);
        Engine.Step(0.02f);
        // Placed after the steps, so the pose set here is the one every test starts from.
        return Place(player, new Vector3(0, 0, -10));
    }

    // A car spawned into the started match and started; ownerId 2 makes it a remote player's.
    static CarScript Car(Team team, Vector3 at, bool bot = false, int owner = 1, float yaw = 0)
    {
        // Place runs before any step, so the car starts already at its spot and heading.
        var car = Place(SpawnCar("Jeep", team, 0, bot), at, yaw);
        // The default owner 1 is the same unit id the nickname test shows as "Player".
        car.PhotonView.ownerId = owner;
        // A step so the new car's components start and the selectors can see it.
        Engine.Step(0.02f);
        return car;
    }

    /// <summary>
    /// Moves the transform directly, bypassing the rigidbody. The heading is a pure yaw about y
    /// with no pitch or roll.
    /// </summary>
    static CarScript Place(CarScript car, Vector3 at, float yaw = 0)
    {
        car.transform.position = at;
        car.transform.rotation = Quaternion.Euler(0, yaw, 0);
        return car;
    }

    // A packet of the remote car's motion, sent lag seconds ago.
    static void Receive(CarScript car, Vector3 position, Quaternion rotation, Vector3 velocity, bool teleport, double lag = 0)
    {
        // A reading stream holds, in order, position, rotation, velocity, a fourth vector that is
        // always zero here, and the teleport flag.
        var stream = new PhotonStream(false, new object[] { position, rotation, velocity, Vector3.zero, teleport });
        // The message time is set lag seconds before now, so the view sees a packet that is lag
        // seconds old.
        car.GetComponent<RigidbodyView>().OnPhotonSerializeView(stream, new PhotonMessageInfo(null, PhotonNetwork.time - lag));
    }

    static object[] Write(System.Action<PhotonStream, PhotonMessageInfo> view)
    {
        // A writing stream with no data: whatever the view writes is appended in order.
        var stream = new PhotonStream(true, null);
        // The message info is left at its default, so the view's write path must not depend on it.
        view(stream, default);
        // Returns the written values in order, so tests can compare them whole or pick one by
        // index, as [4] for the teleport flag.
        return stream.ToArray();
    }

    /// <summary>
    /// Passes when the two points are within 1 mm, which absorbs float error in transform sums.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

    [Fact]
    public void BodyChangerLoadsTheCarModelFromTheCarState()
    {
        EnterBattle();
        var def = ContainerHolder.Container.Resolve<Definitions>().CarDefDict["Buggy"];
        var car = SpawnCar("Buggy", Team.Alpha);
        var model = car.transform.Find("container/Buggy(Clone)");
        var vehicle = car.GetComponent<EVP.VehicleController>();
        // The car definition's wheel radius override reaches the first wheel collider, and that
        // wheel is driven by the model's "fl" node.
        Assert.Equal((def.WheelRadiusOverride, model.Find("fl")), (vehicle.wheels[0].wheelCollider.radius, vehicle.wheels[0].wheelTransform));
        // The rear-right wheel collider sits 0.2 m above the model's "rr" node.
        Near(model.Find("rr").position + new Vector3(0, 0.2f, 0), vehicle.wheels[3].wheelCollider.transform.position);
        var view = car.GetComponent<EVP.VehicleViewConfig>();
        Assert.Equal((6f, 2f), (view.viewDistance, view.viewHeight));
        Near(model.Find("smoke").position, car.transform.Find("smoke").position);
        Assert.False(car.transform.Find("weaponLeft").gameObject.activeSelf);
        // The hit box takes a 2 × 1.6 × 4 size, and the model's own box collider is switched off
        // so only the hit box counts.
        Assert.Equal((new Vector3(2, 1.6f, 4), false), (car.damageable.hitBox.size, model.Find("Box").GetComponent<BoxCollider>().enabled));
        Assert.Equal(new Vector3(125, 125, 250), car.shieldEffect.transform.localScale);
        Assert.NotNull(model.Find("shadowcaster").GetComponent<PlanarShadowCaster>());
    }

    [Fact]
    public void BodyChangerFadesTheCarOutAndInAndGivesItsBoundsAndFlares()
    {
        EnterBattle();
        // A left taillight and a reflection node are added to the prefab before spawning; no right
        // taillight is added, which the check below relies on.
        BootScene.Child("taillight_left", Resources.Load<GameObject>("Cars/Prefabs/Buggy").transform).transform.localPosition = new Vector3(-0.8f, 0.6f, -2);
        BootScene.Child("reflection", Resources.Load<GameObject>("Cars/Prefabs/Buggy").transform);
        var car = SpawnCar("Buggy", Team.Alpha);
        var other = SpawnCar("Jeep", Team.Beta, 0, true);
        Engine.Step(0.02f);
        var body = car.GetComponent<BodyChanger>();
        // The bounds are the hit box's size, centred half its 1.6 m height above the car's origin.
        Assert.Equal(new Bounds(new Vector3(0, 0.8f, 0), new Vector3(2, 1.6f, 4)), body.GetBoundingBox());
        Near(car.transform.position + new Vector3(-0.8f, 0.6f, -2), car.transform.Find("taillight_left").position);
        // With no right taillight on the model, the car's own right flare stays inactive.
        Assert.False(car.transform.Find("taillight_right").gameObject.activeSelf);

        var material = body.GetCarBodyRenderer().material;
        var shadow = car.GetComponentInChildren<PlanarShadowCaster>(true);
        // Faded out while the match prepares: shown, then faded over 2 s from a frame of no time.
        body.FadeIn();
        Engine.Step(0f);
        body.FadeOut(2);
        Engine.Step(1f);
        // Halfway through the 2 s fade the alpha is 0.5. Hiding also switches off the shadow and
        // turns on dither fading.
        Assert.Equal((0.5f, false, false, true), (material.color.a, body.Visible, shadow.enabled, material.IsKeywordEnabled("ENABLE_DITHER_FADE")));
        // While faded out, the car's hit box ignores the other car's, so hidden cars do not
        // collide.
        Assert.Contains((car.damageable.hitBox, other.damageable.hitBox), Physics.Ignored);
        Engine.Step(1.5f);
        // The zero-length step lets the finished fade apply its final value.
        Engine.Step(0f);
        Assert.Equal(0f, material.color.a);
        body.FadeIn();
        // Fading in takes effect at once, with no step: full alpha, shadow back, dither off.
        Assert.Equal((1f, true, true, false), (material.color.a, body.Visible, shadow.enabled, material.IsKeywordEnabled("ENABLE_DITHER_FADE")));
        // Fading in also restores collisions between the two hit boxes.
        Assert.DoesNotContain((car.damageable.hitBox, other.damageable.hitBox), Physics.Ignored);
        Assert.True(car.transform.Find("container/Buggy(Clone)/reflection").gameObject.activeSelf);
    }

    [Fact]
    public void TargetSelectorRegistersBotsWithTheDispatcherAndCachesTheCarsInFrame()
    {
        var player = Battle();
        var first = Car(Team.Beta, new Vector3(-3, 0, 10), bot: true, yaw: 180);
        var second = Car(Team.Beta, new Vector3(3, 0, 10), bot: true, yaw: 180);
        // The two bots share the dispatcher's second, half of it each; the player's car takes no turn there.
        Engine.Step(0.5f);
        // Half a second in, only the first bot has had its turn and picked the player. The second
        // is still without a target.
        Assert.Equal((player, null), (first.TargetSelector.targetCar, second.TargetSelector.targetCar));
        // The player's own selector reports the bot as framed, so frames are cached for cars other
        // than bots' dispatcher turns.
        Assert.True(player.TargetSelector.CachedIsCarInFrame(first));
        // Both a null car and the selector's own car are never reported as framed.
        Assert.False(player.TargetSelector.CachedIsCarInFrame(null) || player.TargetSelector.CachedIsCarInFrame(player));

        Object.Destroy(first.gameObject);
        // The zero step lets the destruction finish before time is counted.
        Engine.Step(0f);
        Engine.Step(0.5f);
        // Half a second after the first bot is gone, the second still has had no turn. Its target
        // comes within the following half second.
        Assert.Null(second.TargetSelector.targetCar);
        Engine.Step(0.5f);
        Assert.Equal(player, second.TargetSelector.targetCar);
    }

    [Fact]
    public void TargetSelectorPicksTheEnemyInFrameLocksOnAndLosesItOutOfFrame()
    {
        var player = Battle();
        var enemy = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        var selector = player.TargetSelector;
        // The enemy is picked as soon as it is placed, before any step, with the lock at 0.
        Assert.Equal((enemy, 0f), (selector.targetCar, selector.lockValue));
        Engine.Step(0.1f);
        var marker = TargetMarker.TargetMarkers[enemy.ViewId];
        for (int i = 0; i < 3; i++) Engine.Step(0.1f);
        // Four 0.1 s steps bring the lock to 0.8, a rise of 2 per second. The target only counts
        // as locked at a full 1.
        Assert.Equal((0.8f, false), (selector.lockValue, selector.TargetLocked));
        Engine.Step(0.1f);
        // The fifth step reaches exactly 1, so the lock is clamped there.
        Assert.Equal((1f, true), (selector.lockValue, selector.TargetLocked));
        // A locked target shows its marker with the "locked" child active.
        Assert.True(marker.gameObject.activeSelf && marker.transform.Find("locked").gameObject.activeSelf);

        // Moved 12 m to the side, the enemy leaves the frame.
        Place(enemy, new Vector3(12, 0, 10));
        Engine.Step(0.5f);
        // Out of frame, the lock drains at 1 per second, from 1 to 0.5, while the target is kept
        // and the locked mark hidden.
        Assert.Equal((enemy, 0.5f, false), (selector.targetCar, selector.lockValue, marker.transform.Find("locked").gameObject.activeSelf));
        Engine.Step(0.5f);
        // Within the next half second the lock runs out and the target is dropped.
        Assert.Null(selector.targetCar);
    }

    [Fact]
    public void TargetSelectionDispatcherUpdatesTheSelectorsInTurnAtMostOneLapAFrame()
    {
        var player = Battle();
        var first = Car(Team.Beta, new Vector3(-3, 0, 10), bot: true, yaw: 180);
        var second = Car(Team.Beta, new Vector3(3, 0, 10), bot: true, yaw: 180);
        // A long frame gives each its one turn (a new target, its lock at 0) and keeps the time left for the next frames.
        Engine.Step(1.6f);
        // A 1.6 s frame still gives each bot only one turn. Both pick the player, so each lock
        // starts at 0.
        Assert.Equal((player, 0f, player, 0f), (first.TargetSelector.targetCar, first.TargetSelector.lockValue, second.TargetSelector.targetCar, second.TargetSelector.lockValue));
        Engine.Step(0.01f);
        // After a further 0.01 s frame, the first selector's lock is already 0.04 while the
        // second's is still 0. The lock grows by the time since a selector's last turn, not by the
        // frame's length.
        Assert.Equal((0.04, 0f), (System.Math.Round(first.TargetSelector.lockValue, 4), second.TargetSelector.lockValue));
        // Each turn counts the time since the last one: 0.41 s, a full lock.
        for (int i = 0; i < 8; i++) Engine.Step(0.05f);
        // Eight 0.05 s frames give the second selector another turn, and the time since its last
        // one fills its lock.
        Assert.Equal(1f, second.TargetSelector.lockValue);
    }

    [Fact]
    public void TargetSelectorSeesACarInRangeWithNothingBetween()
    {
        var player = Battle();
        var enemy = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        var selector = player.TargetSelector;
        // The ray starts at the current weapon socket, not at the car's origin.
        var socket = player.WeaponController.CurrentSocket.position;
        var centre = enemy.damageable.hitBox.transform.position;
        Assert.True(selector.IsVisible(enemy));
        // The ray stops at the front of the car's box, 4 m long.
        Assert.Equal((centre - socket).magnitude * (centre.z - 2 - socket.z) / (centre.z - socket.z), selector.DistanceToCar[enemy], 3);

        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.size = new Vector3(10, 10, 1);
        // A 10 × 10 × 1 wall at the origin stands between the player at z = -10 and the enemy at z
        // = 10. The car is then not visible and its cached distance reads -1.
        Assert.Equal((false, -1f), (selector.IsVisible(enemy), selector.DistanceToCar[enemy]));
        Object.DestroyImmediate(wall.gameObject);
        // The enemy is 61 m off along z, out of range, while 20 m was in range.
        Place(enemy, new Vector3(0, 0, 51));
        Assert.False(selector.IsVisible(enemy));
        // A car with no hit box is never visible, even in range and unblocked.
        Place(enemy, new Vector3(0, 0, 10)).damageable.hitBox = null;
        Assert.False(selector.IsVisible(enemy));
    }

    [Fact]
    public void BotsSeeAWiderConeUpCloseAndSpareANewPlayersWeakOrTurnedAwayCar()
    {
        var player = Place(Battle(), new Vector3(0, 0, -10), 180);
        // The player, facing the bot, 25 m ahead and 36.9° aside: up close the bot's 30° cone widens to 42°; at 40 m it does not.
        var bot = Car(Team.Beta, new Vector3(-15, 0, -30), bot: true);
        bot.TargetSelector.UpdateTargets();
        Assert.True(bot.TargetSelector.CachedIsCarInFrame(player));
        Place(bot, new Vector3(-24, 0, -42));
        bot.TargetSelector.UpdateTargets();
        Assert.False(bot.TargetSelector.CachedIsCarInFrame(player));

        Place(bot, new Vector3(-15, 0, -30));
        // At a tenth of its hitpoints the new player's car is spared even inside the widened cone.
        player.damageable.hitpoints = player.damageable.maxHitpoints * 0.1f;
        bot.TargetSelector.UpdateTargets();
        Assert.False(bot.TargetSelector.CachedIsCarInFrame(player));
        player.damageable.hitpoints = player.damageable.maxHitpoints;
        // Turned back to face +z, the player's car points away from the bot and is spared as well.
        Place(player, new Vector3(0, 0, -10));
        bot.TargetSelector.UpdateTargets();
        Assert.False(bot.TargetSelector.CachedIsCarInFrame(player));
        var experience = ContainerHolder.Container.Resolve<ExperienceModule>();
        // After six battles the player is no longer treated as new, and the turned-away car is
        // framed again.
        for (int i = 0; i < 6; i++) experience.AddBattleExp(true, 0);
        bot.TargetSelector.UpdateTargets();
        Assert.True(bot.TargetSelector.CachedIsCarInFrame(player));
    }

    [Fact]
    public void ThePlayerFramesOnlyCarsInsideTheTargetAreaInFrontOfTheCamera()
    {
        var player = Battle();
        var selector = player.TargetSelector;
        var enemy = Car(Team.Beta, new Vector3(5, 0, 10), owner: 2);
        Engine.Step(0.1f);
        var locked = TargetMarker.TargetMarkers[enemy.ViewId].transform.Find("locked").gameObject;
        // Five metres to the side at 20 m the enemy is visible but outside the target area, so it
        // is not framed, not targeted and shows no lock.
        Assert.Equal((true, false, null, false), (selector.IsVisible(enemy), selector.CachedIsCarInFrame(enemy), selector.targetCar, locked.activeSelf));
        // Straight behind the camera, where the projection falls in the middle of the screen.
        Place(enemy, new Vector3(0, 0, -5));
        Engine.Step(0.1f);
        Assert.Equal((true, false, null), (selector.IsVisible(enemy), selector.CachedIsCarInFrame(enemy), selector.targetCar));
    }

    [Fact]
    public void ABetterRankedEnemyTakesTheTargetAndTheLockStartsOver()
    {
        var player = Battle();
        // The first enemy, given 800 hitpoints, is still picked while it is the only candidate
        // ranked best.
        var first = Car(Team.Beta, new Vector3(-2, 0, 10), owner: 2);
        first.damageable.hitpoints = 800;
        var second = Car(Team.Beta, new Vector3(2, 0, 10), owner: 2);
        Engine.Step(0.1f);
        Assert.Equal(first, player.TargetSelector.targetCar);
        Assert.True(player.TargetSelector.lockValue > 0);
        // Dropping the second to 100 hitpoints makes it rank higher, so it takes the target. The
        // lock restarts from 0 instead of carrying over.
        second.damageable.hitpoints = 100;
        Engine.Step(0.1f);
        Assert.Equal((second, 0f), (player.TargetSelector.targetCar, player.TargetSelector.lockValue));
    }

    [Fact]
    public void TargetComparerRanksEnemyCarsByHitChanceThenRecentDamageThenWeakness()
    {
        var player = Battle();
        // Hit chance falls linearly from 1 at 0 m to 0 at 100 m, so the numbers below can be
        // traced.
        Set(player.WeaponController._view.HitChance, "_byDistance", AnimationCurve.Linear(0, 1, 100, 0));
        var near = Car(Team.Beta, new Vector3(0, 0, 0), owner: 2);
        var far = Car(Team.Beta, new Vector3(0, 0, 30), owner: 2);
        var comparer = new TargetComparer(player);
        // The near car is 10 m off with a chance of 0.9; the far one is 40 m off with 0.6. The
        // near car ranks first (-1) either way round.
        Assert.Equal((-1, 1), (comparer.Compare(near, far), comparer.Compare(far, near)));

        // 10 and 12 m away: hit chances within 0.1 of each other count as equal.
        Place(far, new Vector3(0, 0, 2));
        player.damageable.damagerInfos.Clear();
        // With hit chances of 0.9 and 0.88 counted equal, recent damage from the far car ranks it
        // first, so the result is 1.
        player.damageable.damagerInfos.Add(new DamagerInfo { damagerViewId = far.ViewId, recentDamage = 0.5f });
        Assert.Equal(1, comparer.Compare(near, far));
        player.damageable.damagerInfos.Clear();
        near.damageable.hitpoints = 50;
        far.damageable.hitpoints = 80;
        // With no recent damage, weakness decides: 50 hitpoints against 80 ranks the near car
        // first.
        Assert.Equal(-1, comparer.Compare(near, far));
        near.damageable.barierPoints = 40;
        // Barrier points add to the hitpoints: 50 + 40 = 90 is now more than 80, so the far car
        // ranks first.
        Assert.Equal(1, comparer.Compare(near, far));
        far.damageable.hitpoints = 90;
        // At 90 against 90 the two cars rank equal.
        Assert.Equal(0, comparer.Compare(near, far));
    }

    [Fact]
    public void RigidbodyViewSendsTheCarsMotionWithTheTeleportFlagOnce()
    {
        var player = Battle();
        var body = player.GetComponent<Rigidbody>();
        body.velocity = new Vector3(0, 0, 5);
        var vehicle = player.GetComponent<EVP.VehicleController>();
        // Driving and gravity are switched off here, so the check below can show that the write
        // switches them back on.
        vehicle.enabled = body.useGravity = false;
        var view = player.GetComponent<RigidbodyView>();
        // The match start placed the car at its spawn point, asking for a snap.
        Assert.Equal(new object[] { body.position, body.rotation, new Vector3(0, 0, 5), Vector3.zero, true }, Write(view.OnPhotonSerializeView));
        // Sending the snap also re-enables the vehicle and gravity on the owner's side.
        Assert.True(vehicle.enabled && body.useGravity);
        // The flag is sent once: the next write carries false.
        Assert.Equal(false, Write(view.OnPhotonSerializeView)[4]);
    }

    [Fact]
    public void RigidbodyViewOfARemoteCarFollowsItsPacketsAndDrivesItWhenTheyStop()
    {
        Battle();
        var remote = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        var body = remote.GetComponent<Rigidbody>();
        var vehicle = remote.GetComponent<EVP.VehicleController>();
        Receive(remote, new Vector3(3, 0, 10), Quaternion.Euler(0, 90, 0), Vector3.zero, false);
        // More than 15° off: the heading snaps at once; the position is closed at 1 m a second.
        Assert.Equal((new Vector3(0, 0, 10), Quaternion.Euler(0, 90, 0), false, false), (body.position, body.rotation, vehicle.enabled, body.useGravity));
        Engine.Step(0.02f);
        // One 0.02 s step closes 0.02 m along x.
        Near(new Vector3(0.02f, 0, 10), body.position);
        // No packet for more than two send intervals (0.2 s): the car drives itself.
        Engine.Step(0.5f);
        Assert.True(vehicle.enabled && body.useGravity);
    }

    [Fact]
    public void RigidbodyViewSnapsOnATeleportOrAForcedOne()
    {
        Battle();
        var remote = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        var body = remote.GetComponent<Rigidbody>();
        Receive(remote, new Vector3(20, 0, 10), Quaternion.identity, new Vector3(1, 0, 0), true, lag: 1);
        // A teleport lands exactly on the sent position, not 1 m further along its 1 m/s velocity
        // over the 1 s lag.
        Assert.Equal(new Vector3(20, 0, 10), body.position);
        // A forced teleport makes the next ordinary packet snap too.
        remote.GetComponent<RigidbodyView>().ForceTeleport();
        Receive(remote, new Vector3(0, 0, 10), Quaternion.identity, Vector3.zero, false);
        Assert.Equal(new Vector3(0, 0, 10), body.position);
        Receive(remote, new Vector3(1, 0, 10), Quaternion.identity, Vector3.zero, false);
        // The force is used up: the following packet at 1 m off is approached, not jumped to.
        Assert.Equal(new Vector3(0, 0, 10), body.position);
    }

    [Fact]
    public void RigidbodyViewPullsAFarOffCarBackWithItsHitBoxOff()
    {
        Battle();
        var remote = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        var hitBox = remote.damageable.hitBox;
        // 10 m off at 4 m/s, sent 0.5 s ago: the pull aims 2 m further, at (12,0,10), and goes at the car's speed.
        Receive(remote, new Vector3(10, 0, 10), Quaternion.identity, new Vector3(4, 0, 0), false, lag: 0.5);
        // While the car is pulled back its hit box is off.
        Assert.False(hitBox.enabled);
        // The loop allows up to 2 s of steps for the pull to finish.
        for (int i = 0; i < 40 && !hitBox.enabled; i++) Engine.Step(0.05f);
        Assert.True(hitBox.enabled);
        // The hit box comes back on once the car is within 1 m of the aimed point.
        Assert.True((remote.transform.position - new Vector3(12, 0, 10)).magnitude < 1f);
        // A car that has stopped 8 m off is pulled back too.
        Receive(remote, new Vector3(20, 0, 10), Quaternion.identity, Vector3.zero, false);
        // This loop allows up to 10 s of steps.
        for (int i = 0; i < 20 && !hitBox.enabled; i++) Engine.Step(0.5f);
        Assert.True(hitBox.enabled);
    }

    [Fact]
    public void CarRestoreStoresAGroundedSpotOnceASecondWhenTheCarHasMovedFarEnough()
    {
        var player = Battle();
        var wheels = player.GetComponent<EVP.VehicleController>().wheels;
        // Every wheel reports ground, so only distance and time decide whether a spot is stored.
        foreach (var wheel in wheels) wheel.wheelCollider.isGrounded = true;
        var driven = CarRestoreScript.TotalDistancePlayer;
        // No spot is stored in the first 3 s, as after a reset; then the first one at once.
        Engine.Step(3f);
        Place(player, new Vector3(0, 0, 0));
        Engine.Step(1f);
        Place(player, new Vector3(0, 0, 3));
        Engine.Step(1f);
        // The player drove 10 m, from z = -10 to 0, then 3 m more, so 13 m is added. The player
        // has its own total, apart from the other cars'.
        Assert.Equal(driven + 13f, CarRestoreScript.TotalDistancePlayer, 3);
        CarScript.ResetVehicle();
        // The reset lands on the spot stored at z = 0, raised 1.6 m. The 3 m move was not far
        // enough to store a new one.
        Near(new Vector3(0, 1.6f, 0), player.transform.position);
    }

    [Fact]
    public void CarRestoreResetsTheCarToItsLastSpotOrNearWhereItIs()
    {
        var player = Battle();
        var restore = player.GetComponent<CarRestoreScript>();
        var body = player.GetComponent<Rigidbody>();
        body.velocity = body.angularVelocity = Vector3.one;
        player.transform.rotation = Quaternion.Euler(30, 45, 10);
        restore.ResetCar();
        // With only the start spot, ResetCar puts the car 1 m from the start point raised 1.6 m.
        Assert.Equal(1f, (player.transform.position - new Vector3(0, 1.6f, -10)).magnitude, 3);
        Assert.Equal(45f, player.transform.eulerAngles.y, 3);
        // The reset keeps the 45° heading but removes the 30° pitch and 10° roll.
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 45, 0), player.transform.rotation), 1);

        restore.StorePosition(new Vector3(10, 0, 5), Quaternion.Euler(0, 90, 0));
        CarScript.ResetVehicle();
        // A stored spot is used as given, raised 1.6 m.
        Near(new Vector3(10, 1.6f, 5), player.transform.position);
        // Both linear and angular velocity are cleared by the reset.
        Assert.Equal((Vector3.zero, Vector3.zero), (body.velocity, body.angularVelocity));
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0, 90, 0), player.transform.rotation), 1);
    }

    // The physics engine's part: after the scripts' fixed step it reports the collider staying in the trigger.
    class Contact : MonoBehaviour
    {
        /// <summary>
        /// The object whose OnTriggerStay is called each fixed step.
        /// </summary>
        public GameObject trigger;
        /// <summary>
        /// The collider reported as staying in the trigger.
        /// </summary>
        public Collider other;
        /// <summary>
        /// SendMessage calls OnTriggerStay by name on every component of the trigger object, as the
        /// physics engine would.
        /// </summary>
        void FixedUpdate() => trigger.SendMessage("OnTriggerStay", other);
    }

    [Fact]
    public void CarRestoreSkipsSpotsOffTheGroundOrOverSomethingAndRightAfterAReset()
    {
        Battle();
        var bot = Car(Team.Beta, new Vector3(0, 0, 10), bot: true);
        bot.GetComponent<VehicleBotInput>().enabled = false; // a still target, as the debug mode holds it
        var restore = bot.GetComponent<CarRestoreScript>();
        var wheels = bot.GetComponent<EVP.VehicleController>().wheels;
        foreach (var wheel in wheels) wheel.wheelCollider.isGrounded = true;
        var driven = CarRestoreScript.TotalDistance;
        // The first 3 s pass, after which the spot at z = 10 is stored.
        Engine.Step(3f);
        // One wheel off the ground is enough to skip the spot reached at z = 20.
        wheels[0].wheelCollider.isGrounded = false;
        Place(bot, new Vector3(0, 0, 20));
        Engine.Step(1f);
        wheels[0].wheelCollider.isGrounded = true;
        var rock = new GameObject("Rock").AddComponent<Contact>();
        // The rock reports itself inside the bottom collision trigger, so the spot at z = 30
        // counts as over something.
        rock.trigger = bot.CollisionChecker.Bottom.gameObject;
        rock.other = rock.gameObject.AddComponent<BoxCollider>();
        Place(bot, new Vector3(0, 0, 30));
        Engine.Step(1f);
        Object.DestroyImmediate(rock.gameObject);
        // Neither spot was kept; the distances between samples are counted for the cars other than the player's.
        restore.ResetCar();
        // The reset goes back to z = 10, the only spot kept.
        Near(new Vector3(0, 1.6f, 10), bot.transform.position);
        // Both 10 m moves were still counted, 20 m in all, in the total for cars other than the
        // player's.
        Assert.Equal(driven + 20f, CarRestoreScript.TotalDistance, 3);
        Place(bot, new Vector3(0, 0, 40));
        Engine.Step(1f);
        // Right after a reset nothing is sampled, so the 10 m move to z = 40 adds no distance.
        Assert.Equal(driven + 20f, CarRestoreScript.TotalDistance, 3);
    }

    [Fact]
    public void OwnerNicknameHolderNamesTheCarsUnitUntilTheCarIsGone()
    {
        EnterBattle();
        var names = ContainerHolder.Container.Resolve<NamesHolderRegistry>();
        SpawnCar("Buggy", Team.Alpha);
        var bot = SpawnCar("Jeep", Team.Beta, 0, true);
        var botUnit = bot.ViewId;
        // The player's unit is 1 and is named "Player"; a bot's unit is its view id and is named
        // "BOT".
        Assert.Equal(("Player", "BOT"), (names.GetUnitName(1), names.GetUnitName(botUnit)));
        Object.Destroy(bot.gameObject);
        Engine.Step(0f);
        // Once the bot is destroyed its unit's name is empty, while the player's remains.
        Assert.Equal(("Player", ""), (names.GetUnitName(1), names.GetUnitName(botUnit)));
    }

    [Fact]
    public void CarSmokeOfTheOwnCarFollowsThrottleAccelerationAndDamage()
    {
        var player = Battle();
        var remote = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        // Only the car the player owns gets a smoke script; a remote car has none, not even
        // inactive.
        Assert.Null(remote.GetComponentInChildren<CarSmokeScript>(true));
        var smoke = player.GetComponentInChildren<CarSmokeScript>().GetComponent<ParticleSystem>();
        player.damageable.hitpoints = player.damageable.maxHitpoints / 4;
        // Full throttle gains 8 m/s a second, 0.8 of the load at a coefficient of 0.1.
        Input.SetAxis("Vertical", 1);
        Engine.Step(0.1f);
        // Under load the smoke starts at speed 5 and size 2, its colour 0.8 of the way from gray
        // to black.
        Assert.Equal((5f, 2f, Color.Lerp(Color.gray, Color.black, 0.8f)), (smoke.main.startSpeed.constant, smoke.main.startSize.constant, smoke.main.startColor.color));
        // The rate is Lerp(5, 30, 0.8) = 25, scaled by the share of health lost.
        Assert.Equal(Mathf.Lerp(5, 30, 0.8f) * (1 - player.damageable.Health), smoke.emission.rateOverTime.constant, 3);
        player.GetComponent<EVP.VehicleController>().brakeInput = 1;
        Engine.Step(0f);
        // Braking drops the load to zero, so the colour goes back to gray and the rate to the base
        // 5, scaled the same way.
        Assert.Equal((Color.gray, 5f * (1 - player.damageable.Health)), (smoke.main.startColor.color, smoke.emission.rateOverTime.constant));
    }

    [Fact]
    public void TurretTracksTheSelectorsTargetAndAimsAtItsHitBoxOrFreelyAhead()
    {
        var player = Battle();
        var enemy = Car(Team.Beta, new Vector3(2, 0, 10), owner: 2);
        var turret = player.WeaponController.TurretController;
        var yaw = player.WeaponController._view.Yaw;
        Engine.Step(0.1f);
        // A target resets the time without one to 0 and puts the aim point on the target's hit box
        // centre.
        Assert.Equal((0f, enemy.damageable.hitBox.transform.position), (turret.TimeWithouTarget, turret.TargetAim.position));
        var toEnemy = enemy.transform.position - yaw.position;
        // The yaw node turns to face the enemy, compared by heading only.
        Assert.Equal(Quaternion.LookRotation(toEnemy).eulerAngles.y, yaw.eulerAngles.y, 1);

        Object.Destroy(enemy.gameObject);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // The first step lets the destruction finish; only the second step counts towards the time
        // without a target.
        Assert.Equal(0.1f, turret.TimeWithouTarget, 3);
        // Without a target the aim point lies straight along the turret's forward.
        Assert.Equal(0f, Vector3.Angle(turret.transform.forward, turret.TargetAim.position - turret.transform.position), 1);
        // A car straight ahead is aimed at where the ray meets its box.
        Car(Team.Alpha, new Vector3(0, -0.5f, 10));
        Engine.Step(0.1f);
        // The aim point is where the ray meets the front face of the 4 m box: 10 - 2 = 8 m.
        Near(new Vector3(0, 0, 8), turret.TargetAim.position);
    }

    [Fact]
    public void TurretFiresAtALockedTargetInRangeAndItsRemoteCopyFollows()
    {
        var player = Battle();
        var enemy = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        var weapon = player.WeaponController;
        Engine.Step(0.1f);
        // After 0.1 s the lock is not full, so the turret holds fire.
        Assert.False(weapon.IsShooting);
        for (int i = 0; i < 5; i++) Engine.Step(0.1f);
        // By 0.6 s the lock has been full since 0.5 s, and the turret fires.
        Assert.True(weapon.IsShooting);
        // The turret sends whether it is shooting and the view id of its target.
        Assert.Equal(new object[] { true, enemy.ViewId }, Write(weapon.TurretController.OnPhotonSerializeView));

        var copy = enemy.WeaponController.TurretController;
        // The enemy's turret copy reads a packet saying it shoots at the player.
        copy.OnPhotonSerializeView(new PhotonStream(false, new object[] { true, player.ViewId }), default);
        Engine.Step(0.1f);
        // Within one step the copy shoots and aims at the player's hit box.
        Assert.Equal((true, player.damageable.hitBox.transform.position), (enemy.WeaponController.IsShooting, copy.TargetAim.position));
    }

    [Fact]
    public void TurretHoldsFireWhileTheModeForbidsMovingAndInsideTheWeaponsMinimumDistance()
    {
        var player = Battle();
        var enemy = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        // As heavy as a car, so the shots' push does not throw it out of sight.
        enemy.GetComponent<Rigidbody>().mass = 1500;
        var weapon = player.WeaponController;
        // Seven steps lock the target and start fire.
        for (int i = 0; i < 7; i++) Engine.Step(0.1f);
        // The mode prepares again, as when it is turned on.
        var mode = GameModePicker.instance.GameModeObject.gameObject;
        mode.SetActive(false);
        mode.SetActive(true);
        Engine.Step(0.1f);
        // After the mode prepares again the target stays locked, yet the turret holds fire.
        Assert.Equal((true, false), (player.TargetSelector.TargetLocked, weapon.IsShooting));
        // Reporting the respawn lets the turret fire again.
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0.1f);
        Assert.True(weapon.IsShooting);
        // The ray meets the box 9 m away, inside the weapon's minimum distance once it is 10.
        Place(enemy, new Vector3(0, 0, 2));
        // Raising the weapon's minimum distance to 10 puts the 9 m hit inside it.
        weapon.TurretController.weapon.MinDistance = 10;
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // The target stays locked, but the turret holds fire inside the minimum distance.
        Assert.Equal((true, false), (player.TargetSelector.TargetLocked, weapon.IsShooting));
    }
}
