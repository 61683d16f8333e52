using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using EVP;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The car: its spawn from the network, state sync, effects, skills and abilities, health bar, death and respawn, per-frame
// update and lookups, in a battle on the offline Photon stand-in with the local player on Alpha.
public class CarTests : SceneTest
{
    /// <summary>
    /// Every lookup of a scene service goes through the one DI container, so tests see the same
    /// HUD, definitions and results collector that the car itself resolves.
    /// </summary>
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    // The battle level with its HUD shown, as the level's loading leaves it.
    static void Battle(GameMode mode = GameMode.TeamDeathmatch)
    {
        // The mode is set on the static picker before the level is entered, and `GrabPoints` tests
        // pass their mode here.
        GameModePicker.GameMode = mode;
        EnterBattle();
        Resolve<HUD>().gameObject.SetActive(true);
    }

    // The player's car in a started match: the car starts, is held before the match, and the skirmish button releases it.
    static CarScript Player(string carId = "Buggy", string weaponId = "Vulcan")
    {
        // Spawns on Alpha spawn point 0 as a non-bot; the first zero-length step runs the car's
        // `Start`.
        var car = SpawnCar(carId, Team.Alpha, 0, false, weaponId);
        Engine.Step(0f);
        // Until the game mode gets a player respawn, the car stays held and unseen, as
        // `BeforeTheMatchThePlayersCarWaitsUnseenUntilHeJoins` shows; the following step lets that
        // release take effect.
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0f);
        return car;
    }

    // Another player's car: owned by actor 2 from before its Start.
    static CarScript Remote(string carId, Team team, int spawnPoint = 1)
    {
        var car = SpawnCar(carId, team, spawnPoint);
        // The owner is changed before any engine step, so the car's `Start` already sees it as not
        // the local player's. That makes it a puppet with a HUD health bar instead of a driven
        // car.
        car.PhotonView.ownerId = 2;
        return car;
    }

    /// <summary>
    /// Reads the constant emission rate of a named child particle system; the tests treat 30 as the
    /// effect being on and 0 as off.
    /// </summary>
    static float Rate(CarScript car, string effect) => car.transform.Find(effect).GetComponent<ParticleSystem>().emission.rateOverTime.constant;

    // The one remote car's health bar, on the HUD.
    static HealthBar Bar() => Resolve<HUD>().healthbars.GetComponentInChildren<HealthBar>(true);

    static void Run(float seconds, float dt = 0.1f)
    {
        // The 1e-4 margin stops float drift from adding one extra step: `Run(0.3f)` with steps of
        // 0.1 takes exactly three steps, even though `t` only reaches about 0.29999 after them.
        for (float t = 0; t < seconds - 1e-4f; t += dt) Engine.Step(dt);
    }

    [Fact]
    public void SpawnPlacesTheCarByItsCarStateAtItsTeamsSpawnPoint()
    {
        Battle();
        var player = SpawnCar("Buggy", Team.Alpha, 1);
        var bot = SpawnCar("Jeep", Team.Beta, 2, true, "RailGun");
        // Alpha spawn point 1 is at (5, 0, -40). The bot on Beta point 2 is placed at (10, 0, 40)
        // and turned 180 degrees, and its name and unit id both come out as 1002.
        Assert.Equal(("Car(Clone)", 1, new Vector3(5, 0, -40)), (player.name, player.UnitId, player.transform.position));
        Assert.Equal(("BOT_1002", 1002, new Vector3(10, 0, 40), 180f), (bot.name, bot.UnitId, bot.transform.position, bot.transform.eulerAngles.y));
        // The bot was given no weapon upgrade, so it gets upgrade index 0 and 5 rounds; the Jeep's
        // maximum is 1600 hit points.
        Assert.Equal((CarType.Jeep, "RailGun_0", 5, 1600f), (bot.CarType, bot.WeaponController.WeaponUpgradeDef.Id, bot.WeaponController.ammo, bot.damageable.maxHitpoints));
        // Only the bot gets wheel hit correction turned off; the player's car keeps it.
        Assert.Equal((22f, true, false), (bot._vehicleController.MaxSpeedForward, bot._vehicleController.disableWheelHitCorrection, player._vehicleController.disableWheelHitCorrection));
        Assert.Equal(25f, CameraSpeedEffects.maxSpeedForward);
        // The bot's damage factor is 1/1.5, about 0.667, checked to four decimal places.
        Assert.Equal(1f / 1.5f, bot.WeaponController.DamageKoeff, 4); // a new player's enemy bot hits softer
        Assert.All(bot.GetComponentsInChildren<Transform>(true), t => Assert.Equal(LayerMask.NameToLayer("Car"), t.gameObject.layer));
    }

    [Fact]
    public void ACarStateWithoutWeaponUpgradeTakesTheWeaponsFirstUpgrade()
    {
        Battle();
        var bot = SpawnCar("Jeep", Team.Beta, 0, true);
        // Spawning again over an existing car replaces its type, weapon and hit points and moves
        // it, here to Alpha point 2 at (10, 0, -40). The empty upgrade id falls back to
        // `RailGun_0`.
        bot.SpawnCar(new CarState { CarId = "Buggy", UpgradeId = "Buggy_1", MainWeaponId = "RailGun", MainWeaponUpgradeId = "" }, Team.Alpha, 2, true);
        Assert.Equal(("RailGun_0", CarType.Buggy, 1100f, new Vector3(10, 0, -40)), (bot.WeaponController.WeaponUpgradeDef.Id, bot.CarType, bot.damageable.maxHitpoints, bot.transform.position));
    }

    [Fact]
    public void StateSyncSendsFireHealAndTargetAndTheReaderTakesThem()
    {
        Battle();
        var player = SpawnCar("Buggy", Team.Alpha);
        var remote = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        player.AddEffect(EffectType.Fire);
        var stream = new PhotonStream(true, null);
        player.OnPhotonSerializeView(stream, default);
        // The written stream holds, in order: fire on, heal on, and the target car's view id. A
        // value of -1 stands for no target.
        Assert.Equal(new object[] { true, false, -1 }, stream.ToArray());
        player.WeaponController.targetCar = remote;
        player.OnPhotonSerializeView(stream = new PhotonStream(true, null), default);
        // Once a target is set, its view id takes the third slot in place of -1.
        Assert.Equal(remote.ViewId, stream.ToArray()[2]);

        // A reading stream fed `{ false, true, player.ViewId }` turns fire off, turns heal on and
        // sets the target, all by view id.
        remote.OnPhotonSerializeView(new PhotonStream(false, new object[] { false, true, player.ViewId }), default);
        Engine.Step(0.5f);
        // Half a second after the read, the heal particles run at 30 and the disconnect overlay on
        // the remote car's bar is still hidden.
        Assert.Equal((player, 30f, 0f), (remote.WeaponController.targetCar, Rate(remote, "HealEffect"), Bar().DisconnectCanvasGroup.alpha));
        // With no further read, the overlay is fully shown by 1.1 seconds after the last one.
        Engine.Step(0.6f);
        Assert.Equal(1f, Bar().DisconnectCanvasGroup.alpha);
    }

    /// <summary>
    /// Looks only at the HUD's effect icons, inactive ones included, and counts an icon as shown
    /// when its own object is active.
    /// </summary>
    static bool Shown(Effect effect) => Resolve<HUD>().GetComponentsInChildren<EffectIcon>(true).Any(icon => icon.effect == effect && icon.gameObject.activeSelf);

    [Fact]
    public void EffectsListKeepsFireOnUntilItsLastEffectEndsAndMirrorsThemOnTheHud()
    {
        Battle();
        var car = Player();
        var first = car.AddEffect(EffectType.Fire);
        var second = car.AddEffect(EffectType.Fire);
        // Two fire effects can stack. `GetEffect` returns the first one added, its icon shows, and
        // the fire sound is played.
        Assert.Equal((first, true, true), (car.GetEffect(EffectType.Fire), Shown(first), MasterAudio.Played.Contains("Fire")));
        car.RemoveEffect(first);
        Engine.Step(0.1f);
        // Removing one of two fire effects keeps the particles at 30, hides only that effect's
        // icon and leaves the other shown.
        Assert.Equal((30f, false, true), (Rate(car, "FireEffect"), Shown(first), Shown(second)));
        car.RemoveEffect(second);
        Engine.Step(0.1f);
        // Only after the last fire effect goes do the particles drop to 0 and the lookup return
        // null.
        Assert.Equal((0f, null, false), (Rate(car, "FireEffect"), car.GetEffect(EffectType.Fire), Shown(second)));
    }

    [Fact]
    public void PoliceSlowdownTakesItsShareOffTheSpeedLimitForItsTime()
    {
        Battle();
        var car = Player();
        // The share passed in is stored as the speed controller's slowdown factor.
        car.ApplyPoliceSlowdown(0.4f);
        Assert.Equal(0.4f, car._vehicleController.VehicleSpeed.PoliceSlowdownKoeff);
        // At 1.9 seconds the slowdown effect is still present; by 2.1 seconds both the factor and
        // the effect are gone.
        Run(1.9f);
        Assert.NotNull(car.GetEffect(EffectType.Slowdown));
        Run(0.2f);
        Assert.Equal((0f, null), (car._vehicleController.VehicleSpeed.PoliceSlowdownKoeff, car.GetEffect(EffectType.Slowdown)));
    }

    [Fact]
    public void InvincibilityBlocksDamageForItsTimeAndThenCoolsDown()
    {
        Battle();
        var car = Player();
        // The car applies damage to itself here; 500 damage during invincibility leaves the full
        // 1000 hit points.
        car.TryApplyInvinsibility();
        car.damageable.ApplyDamage(car.ViewId, 500f);
        Run(0.3f);
        Assert.Equal((true, 1000f), (car.IsInvincible, car.damageable.hitpoints));
        // At 3.2 seconds in, invincibility has ended and its effect is removed, so the next 500
        // damage lands and leaves 500.
        Run(2.9f);
        Assert.Equal((false, null), (car.IsInvincible, car.GetEffect(EffectType.Invincibility)));
        car.damageable.ApplyDamage(car.ViewId, 500f);
        Run(0.3f);
        Assert.Equal(500f, car.damageable.hitpoints);
        // A second try straight after the end is refused, while the ability cools down.
        car.TryApplyInvinsibility();
        Assert.False(car.IsInvincible);
        // After 15 more seconds the same call succeeds again.
        Run(15f);
        car.TryApplyInvinsibility();
        Assert.True(car.IsInvincible);
    }

    /// <summary>
    /// The alpha of the target frame's image is what the damage boost tints: 0.75 while the boost
    /// is active.
    /// </summary>
    static Color FrameColor() => Resolve<HUD>().targetArea.transform.Find("frame").GetComponent<Image>().color;

    [Fact]
    public void DamageBoostChargesFromThePlayersHitsAndRaisesHisDamageForItsTime()
    {
        Battle();
        var defs = Resolve<Definitions>();
        // The definitions are edited before the car spawns, so the Buggy's default upgrade carries
        // the damage skill with a target of 0.5.
        defs.CarUpgradeDefDict["Buggy_0"].SkillId = "damage";
        defs.SkillDefDict["damage"].ChargeTarget = 0.5f;
        var player = Player();
        var remote = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        // Damage the player deals to a remote car charges the player's boost: 125 gives 0.25
        // progress and shows a "125" damage number on the HUD.
        remote.damageable.RemoteApplyDamage(player.ViewId, remote.ViewId, 125f, false);
        Assert.Equal(0.25f, player.GetEffect(EffectType.ChargedExtraDamage).progress);
        Assert.Contains(Resolve<HUD>().damageNumbers.GetComponentsInChildren<TextMeshProUGUI>(), t => t.enabled && t.text == "125");
        // Another 375, for 500 in all, fills the charge. One frame later the player's damage
        // factor is 1.5 and the frame alpha is 0.75.
        remote.damageable.RemoteApplyDamage(player.ViewId, remote.ViewId, 375f, false);
        Engine.Step(0.1f);
        Assert.Equal((1.5f, 0.75f), (player.WeaponController.DamageKoeff, FrameColor().a));
        // After 5.1 seconds the boost has run out, the factor is back to 1 and the frame alpha has
        // changed.
        Run(5.1f);
        Assert.Equal(1f, player.WeaponController.DamageKoeff);
        Assert.NotEqual(0.75f, FrameColor().a);
        // The spent charge starts again from zero: the same 125 gives 0.25 once more.
        remote.damageable.RemoteApplyDamage(player.ViewId, remote.ViewId, 125f, false);
        Assert.Equal(0.25f, player.GetEffect(EffectType.ChargedExtraDamage).progress);
    }

    [Fact]
    public void RamBoostChargesWithSpeedAndThrottleAndARamSpendsIt()
    {
        Battle();
        // Lowers the ram skill's charge target before spawning. With gravity off, the car keeps
        // its 30 forward speed while throttle is held at 0.5.
        Resolve<Definitions>().SkillDefDict["ram"].ChargeTarget = 5f;
        var car = Player();
        var body = car.GetComponent<Rigidbody>();
        body.useGravity = false;
        body.velocity = new Vector3(0, 0, 30);
        Input.SetAxis("Vertical", 0.5f);
        Run(1f);
        var charge = car.GetEffect(EffectType.ChargedExtraRamDamage);
        // One second of this gives 0.1 progress, checked to two places.
        Assert.Equal(0.1f, charge.progress, 2);
        Run(9.2f);
        // By 10.2 seconds the charge is full: the ram boost reads 1 and the charge is marked as
        // used.
        Assert.Equal((1f, true), (car.RamDamageBoost, charge.isUsed));
        // A ram spends the boost at once, clearing both the progress and the used flag.
        car.OnRam();
        Assert.Equal((0f, 0f, false), (car.RamDamageBoost, charge.progress, charge.isUsed));
    }

    [Fact]
    public void ArmourTopsTheBarrierUpAfterItsTimeAndShowsFromHalfway()
    {
        Battle();
        var car = Player("Jeep");
        // The Jeep starts with no barrier. At 4.5 seconds its armour effect reads about half done,
        // yet no barrier points have been added.
        Run(4.5f);
        Assert.Equal(0.5f, car.AddBarrierPointsEffect.progress, 1);
        Assert.Equal(0f, car.damageable.barierPoints);
        // By 6.3 seconds the barrier has been topped up to 480 and the shield effect is showing.
        Run(1.8f);
        Assert.Equal(480f, car.damageable.barierPoints, 2);
        Assert.True(car.shieldEffect.enabled);
    }

    [Fact]
    public void DamageToThePlayerShakesTheCameraCountsAndRestartsTheArmourWait()
    {
        Battle();
        var car = Player("Jeep");
        var remote = Remote("Buggy", Team.Beta);
        // The hit comes 4 seconds into the armour wait. Its effects are checked here: a slight
        // camera shake on the next frame, and later the damage recorded in the battle result.
        Run(4f);
        car.damageable.RemoteApplyDamage(remote.ViewId, car.ViewId, 100f, false);
        Engine.Step(0.1f);
        Assert.InRange(CameraRig().transform.Find("Camera").localPosition.magnitude, 1e-4f, 0.1f);
        // At 3.9 seconds after the hit there is still no barrier, because the wait restarted from
        // the hit instead of finishing its first run.
        Run(3.9f);
        Assert.Equal(0f, car.damageable.barierPoints);
        Run(2.3f);
        Assert.Equal(480f, car.damageable.barierPoints, 2);
        Assert.Equal(50, Resolve<BattleResultsCollector>().BattleResult.DamageReceived);
    }

    [Fact]
    public void ShieldFlashesForASecondWhenTheBarrierGrows()
    {
        Battle();
        var car = Player();
        // Adding barrier points turns the shield renderer on at once.
        car.damageable.RemoteAddBarrier(car.ViewId, 100f);
        Assert.True(car.shieldEffect.enabled);
        Run(0.5f);
        // Half a second in, the z component of the shader's `_ScrollParams` is back near 0. By 1.1
        // seconds the renderer is off.
        Assert.Equal(0f, car.shieldEffect.material.GetVector("_ScrollParams").z, 3);
        Run(0.6f);
        Assert.False(car.shieldEffect.enabled);
    }

    [Fact]
    public void PickupsBoostDamageOnceAndHealOrShieldByAQuarterOfMaxHealth()
    {
        Battle();
        var car = Player();
        // Health and barrier pickups each add 250, a quarter of the Buggy's 1000 maximum: hit
        // points go from 500 to 750, and the barrier from 0 to 250.
        car.damageable.hitpoints = 500;
        car.OnPickUp(PickableType.PickableHealth);
        car.OnPickUp(PickableType.BarrierHeal);
        Assert.Equal((750f, 250f, true), (car.damageable.hitpoints, car.damageable.barierPoints, MasterAudio.Played.Contains("PickUp")));
        // A second damage pickup 5 seconds after the first keeps the factor at 1.5 instead of
        // raising it. The boost is still on at 14.9 seconds after the first pickup and gone by
        // 15.1.
        car.OnPickUp(PickableType.ExtraDamage);
        Run(5f);
        car.OnPickUp(PickableType.ExtraDamage);
        Run(9.9f);
        Assert.Equal(1.5f, car.WeaponController.DamageKoeff);
        Run(0.2f);
        Assert.Equal((1f, null), (car.WeaponController.DamageKoeff, car.GetEffect(EffectType.PickUpExtraDamage)));
    }

    [Fact]
    public void HealthBarShowsHealthAndBarrierAsSharesAndPushesThemToARemoteCarsBar()
    {
        Battle();
        var player = Player();
        var remote = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        (remote.damageable.hitpoints, remote.damageable.barierPoints) = (600, 500);
        // For 600 hit points plus 500 barrier, above the remote Buggy's 1000 maximum, health reads
        // 600/1100 and barrier reads 1, with `MaxHealth` at 1500.
        Engine.Step(0.1f);
        Assert.Equal((600f / 1100, 1f, 1500), (remote.Health, remote.Barrier, remote.MaxHealth));
        var bar = Bar().transform;
        // The remote car's HUD bar is filled with the same shares as the car's own properties.
        Assert.Equal((600f / 1100, 1f), (bar.Find("health").GetComponent<Image>().fillAmount, bar.Find("barrier").GetComponent<Image>().fillAmount));
        // A `MaxHealth` of 1500 gives 15 `Bar` segments.
        Assert.Equal(15, bar.GetComponentsInChildren<Image>().Count(i => i.name.StartsWith("Bar")));
        (remote.damageable.hitpoints, remote.damageable.barierPoints) = (500, 0);
        Engine.Step(0.1f);
        // With 500 hit points and no barrier, the shares become 0.5 and 0, and `MaxHealth` falls
        // back to 1000.
        Assert.Equal((0.5f, 0f, 1000), (remote.Health, remote.Barrier, remote.MaxHealth));
        (player.damageable.hitpoints, player.damageable.barierPoints) = (500, 100);
        Engine.Step(0.1f);
        // The local player's car gets the same properties: 500 and 100 of 1000 give health 0.5 and
        // barrier 0.6.
        Assert.Equal((0.5f, 0.6f), (player.Health, player.Barrier));
    }

    [Fact]
    public void AHealShowsRepairUntilOneAndAHalfSecondsAfterTheHealersLastHeal()
    {
        Battle();
        var car = Player();
        car.damageable.hitpoints = 500;
        // The car heals itself. The heal at 0 seconds and the one at 1 second come from the same
        // healer, so the repair time counts from the second one.
        car.damageable.Heal(car.ViewId, 100f);
        Engine.Step(1f);
        Assert.Equal(30f, Rate(car, "HealEffect"));
        car.damageable.Heal(car.ViewId, 100f);
        Engine.Step(1f);
        Assert.NotNull(car.GetEffect(EffectType.Repair));
        // At 2.6 seconds, past 1.5 seconds after the last heal, the extra zero-length step lets
        // the removal take effect before the check.
        Engine.Step(0.6f);
        Engine.Step(0f);
        Assert.Equal((null, 0f), (car.GetEffect(EffectType.Repair), Rate(car, "HealEffect")));
    }

    /// <summary>
    /// Finds the camera rig by its tag, so it works whichever car the camera follows.
    /// </summary>
    static VehicleCameraController CameraRig() => GameObject.FindGameObjectWithTag("CameraController").GetComponent<VehicleCameraController>();

    [Fact]
    public void StartSetsEachCarUpByItsRole()
    {
        Battle();
        var loaded = 0;
        // Counts how often `PlayerCarLoaded` fires while three cars of different roles start. Only
        // the local player's car should raise it.
        System.Action onLoaded = () => loaded++;
        CarScript.PlayerCarLoaded += onLoaded;
        var player = SpawnCar("Buggy", Team.Alpha);
        var ally = SpawnCar("Jeep", Team.Alpha, 1, true);
        var enemy = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        CarScript.PlayerCarLoaded -= onLoaded;
        // The local car becomes the static `Player`, its team becomes `PlayerTeam`, and the event
        // fires once for three spawns.
        Assert.Equal((player, Team.Alpha, 1), (CarScript.Player, CarScript.PlayerTeam, loaded));
        // The local car gets standard input and a target selector; the ally bot gets an enabled
        // brain.
        Assert.True(player.GetComponent<VehicleStandardInput>() != null && player.TargetSelector != null && ally.GetComponent<BotBrain>().enabled);
        // The remote enemy has its vehicle controller off and is moved by the puppet wheels
        // controller instead.
        Assert.Equal((false, true), (enemy._vehicleController.enabled, enemy.GetComponent<PuppetWheelsController>().enabled));
        var widgets = Resolve<HUD>().healthbars;
        // Bars are created for the ally and the enemy only, coloured green and red in that order;
        // the local car has none.
        Assert.Equal(new[] { Color.green, Color.red }, widgets.GetComponentsInChildren<HealthBar>().Select(bar => bar.transform.Find("health").GetComponent<Image>().color));
        // Only the enemy gets a target marker and an off-screen indicator.
        Assert.Equal((1, 1), (widgets.GetComponentsInChildren<TargetMarker>(true).Length, widgets.GetComponentsInChildren<OffscreenIndicator>(true).Length));
    }

    [Fact]
    public void InTheMenuSceneACarIsOnlyOnShow()
    {
        BootScene.Load();
        // Outside a battle the car prefab is loaded straight from Resources and dressed by
        // `BodyChanger` and `ApplyCarState`.
        var car = Object.Instantiate(Resources.Load<GameObject>("Car")).GetComponent<CarScript>();
        var state = new CarState { CarId = "Buggy", UpgradeId = "Buggy_0", MainWeaponId = "Vulcan" };
        car.GetComponent<BodyChanger>().ApplyCarState(state);
        car.ApplyCarState(state);
        Engine.Step(0f);
        // After its start, the car script is disabled, its audio child is off and it is not added
        // to the players list.
        Assert.Equal((false, false, 0), (car.enabled, car.transform.Find("Audio").gameObject.activeSelf, CarScript.PlayersList.Count));
    }

    [Fact]
    public void DeathShowsTheRespawnScreenAndTheCarRespawnsAtItsSpawnPoint10SecondsLater()
    {
        Battle();
        var car = Player();
        var ally = SpawnCar("Jeep", Team.Alpha, 1, true);
        var killer = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        var events = new List<string>();
        System.Action<int, CarScript> onDeath = (k, c) => events.Add("death " + k);
        System.Action<CarScript> onReset = c => events.Add("reset");
        CarScript.CarDeath += onDeath;
        CarScript.CarReset += onReset;
        // One death takes one life from the starting count, leaving `int.MaxValue - 1`, and opens
        // the respawn screen at once.
        car.damageable.RegisterDeath(killer.ViewId, car.ViewId);
        Assert.Equal((int.MaxValue - 1, true), (car.Lives, Object.FindObjectOfType<RespawnScreen>() != null));
        Engine.Step(0.5f);
        // Half a second after death, the fire particles burn at 30 and the flares are hidden.
        Assert.Equal((30f, false), (Rate(car, "FireEffect"), car.GetComponentInChildren<CarFlaresScript>(true).gameObject.activeSelf));
        Run(9.4f);
        // At 9.9 seconds the car is still dead and the camera follows the ally.
        Assert.Equal((false, ally.transform), (car.damageable.isAlive, CameraRig().target));
        // By 10.2 seconds the car has respawned at its spawn point (0, 0, -40) and the camera is
        // back on it. The events fired are one death with the killer's view id, then one reset.
        Run(0.3f);
        CarScript.CarDeath -= onDeath;
        CarScript.CarReset -= onReset;
        Assert.Equal(new[] { "death " + killer.ViewId, "reset" }, events);
        Assert.Equal((true, new Vector3(0, 0, -40), car.transform), (car.damageable.isAlive, car.transform.position, CameraRig().target));
    }

    [Fact]
    public void BeforeTheMatchThePlayersCarWaitsUnseenUntilHeJoins()
    {
        Battle();
        var car = SpawnCar("Buggy", Team.Alpha);
        // For 5 seconds without a player respawn, the car's flares stay hidden and the camera
        // looks at the level from (0, 30, -60) with no target.
        Run(5f);
        var flares = car.GetComponentInChildren<CarFlaresScript>(true).gameObject;
        var rig = CameraRig();
        Assert.Equal((false, null, VehicleCameraController.Mode.LookAt, new Vector3(0, 30, -60)), (flares.activeSelf, rig.target, rig.mode, rig.transform.position));
        // The game mode's player respawn switches the rig to smooth follow on the car and shows
        // the flares.
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0f);
        Assert.Equal((true, car.transform, VehicleCameraController.Mode.SmoothFollow), (flares.activeSelf, rig.target, rig.mode));
    }

    [Fact]
    public void ResettingTheRespawnTimerDuringTheClearUpRespawnsOnTheNextFrame()
    {
        Battle();
        var car = Player();
        var killer = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        // The timer is reset 1 second after death, well before the 10-second respawn, and the car
        // is alive one 0.1-second step later.
        car.damageable.RegisterDeath(killer.ViewId, car.ViewId);
        Run(1f);
        car.ResetRespawnTimer();
        Engine.Step(0.1f);
        Assert.True(car.damageable.isAlive);
    }

    [Fact]
    public void ACarOutOfLivesOrInAModeWithoutResetStaysDead()
    {
        Battle();
        var car = Player();
        var bot = SpawnCar("Jeep", Team.Beta, 0, true);
        Engine.Step(0f);
        // With one life left, the bot's death takes it to 0 and it is never brought back.
        bot.Lives = 1;
        bot.damageable.RegisterDeath(car.ViewId, bot.ViewId);
        // Sets the private `_isResetDisabled` field on the mode object, so the player's car, which
        // still has lives, stays dead too after 12 seconds.
        BootScene.Set(GameModePicker.instance.GameModeObject, "_isResetDisabled", true);
        car.damageable.RegisterDeath(bot.ViewId, car.ViewId);
        Run(12f);
        Assert.Equal((0, false, false), (bot.Lives, bot.damageable.isAlive, car.damageable.isAlive));
    }

    [Fact]
    public void ARemoteCarsDeathHidesItsBarAndIndicatorUntilItRespawnsAndCountsAKillUnderBonus()
    {
        Battle();
        var player = Player();
        var remote = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        // The damage pickup is active when the player kills the remote car, so the kill is counted
        // under bonus.
        player.OnPickUp(PickableType.ExtraDamage);
        remote.damageable.RegisterDeath(player.ViewId, remote.ViewId);
        var indicator = Resolve<HUD>().healthbars.GetComponentInChildren<OffscreenIndicator>(true).gameObject;
        // The dead car's bar content fades to alpha 0 and its off-screen indicator is turned off.
        Assert.Equal((0f, false, 1), (Bar().ContentCanvasGroup.alpha, indicator.activeSelf, Resolve<BattleResultsCollector>().BattleResult.KillUnderBonus));
        // After the 10.3 seconds that cover the respawn, the bar and the indicator are back.
        Run(10.3f);
        Assert.Equal((1f, true), (Bar().ContentCanvasGroup.alpha, indicator.activeSelf));
    }

    /// <summary>
    /// Reads a HUD image's fill amount, between 0 and 1.
    /// </summary>
    static float Fill(Transform parent, string name) => parent.Find(name).GetComponent<Image>().fillAmount;

    [Fact]
    public void EachFrameThePlayersCarFeedsTheTargetFrameAimsAtTheSelectedCarAndAgesRecentDamage()
    {
        Battle();
        var car = Player("Buggy", "RailGun");
        var enemy = SpawnCar("Buggy", Team.Beta, 0, true);
        enemy.GetComponent<Rigidbody>().useGravity = false;
        enemy.transform.position = new Vector3(0, 0, 10);
        (car.WeaponController.ammo, car.WeaponController.reloadTimer) = (2, 1f);
        // An entry with 0.15 seconds left survives the first 0.1-second frame and is removed
        // within the next 0.3 seconds, so each frame counts its time down.
        CarScript.RecentlyDamagedPlayers.Add(new RecentlyDamagedPlayer { ViewId = enemy.ViewId, Time = 0.15f });
        Engine.Step(0.1f);
        var area = Resolve<HUD>().targetArea.transform;
        Assert.Equal((0.4f, 0.25f, 5), (Fill(area, "ammo"), Fill(area, "reload"), area.Cast<Transform>().Count(t => t.name.StartsWith("AmmoBar") && t.gameObject.activeSelf)));
        Assert.Single(CarScript.RecentlyDamagedPlayers);
        Run(0.3f);
        Assert.Empty(CarScript.RecentlyDamagedPlayers);
        // The enemy 10 metres straight ahead becomes the weapon's target and the camera's
        // secondary follow target.
        Assert.Equal((enemy, enemy.transform), (car.WeaponController.targetCar, CameraRig().smoothFollow.secondaryTarget));
    }

    [Fact]
    public void AmmoOver10IsShownInTenthsRoundedUp()
    {
        Battle();
        var car = Player();
        // With 50 rounds, ten `AmmoBar` segments are active and the fill reads 0.6.
        car.WeaponController.ammo = 50;
        Engine.Step(0.1f);
        Assert.Equal((0.6f, 10), (Fill(Resolve<HUD>().targetArea.transform, "ammo"), Resolve<HUD>().targetArea.transform.Cast<Transform>().Count(t => t.name.StartsWith("AmmoBar") && t.gameObject.activeSelf)));
    }

    [Fact]
    public void LandingAfterALongFlightWithDamageDealtInTheAirCountsAFlightDamage()
    {
        Battle();
        var car = Player();
        var remote = Remote("Buggy", Team.Beta);
        // With nothing under the wheels, one second in the air marks the car as flying for long.
        Run(1f);
        Assert.True(car.IsCarFlyingForLong);
        // The player damages the remote car while airborne. Grounding every wheel then ends the
        // flight on the next frame.
        remote.damageable.RemoteApplyDamage(car.ViewId, remote.ViewId, 10f, false);
        foreach (var wheel in car.GetComponentsInChildren<WheelCollider>()) wheel.isGrounded = true;
        Engine.Step(0.1f);
        // Landing records one flight damage and clears both the flight timer and the in-air damage
        // flag.
        Assert.Equal((1, 0f, false), (Resolve<BattleResultsCollector>().BattleResult.FlightDamages, car.FlightTimer, car.DealtDamageInAir));
    }

    [Fact]
    public void ARemoteCarsEngineIsHeardOnlyWithin20MetresOfThePlayer()
    {
        Battle();
        var player = Player();
        var remote = Remote("Buggy", Team.Beta);
        Engine.Step(0.1f);
        var audio = remote.GetComponentInChildren<VehicleAudio>();
        // At its spawn point, far from the player, the remote car's engine audio is off.
        Assert.False(audio.DoAudio);
        // Moving it 19 metres from the player, inside the 20-metre range, turns the audio on by
        // the next frame.
        remote.transform.position = player.transform.position + new Vector3(0, 0, 19);
        Engine.Step(0f);
        Assert.True(audio.DoAudio);
    }

    [Fact]
    public void GrabPointsScoreFollowsTheScoreboardAndAPickupOnlyCountsAPoint()
    {
        Battle(GameMode.GrabPoints);
        var player = Player();
        var bot = SpawnCar("Buggy", Team.Beta, 1, true);
        Engine.Step(0f);
        // A scoreboard entry holding three items gives the bot a score of 3. That score is shown
        // on its bar with a cubes sprite tag and, as a plain number, on its off-screen indicator.
        SendScoreboard(new ScoreboardPlayerState { UnitId = bot.UnitId, Team = Team.Beta, Items = { 11, 12, 13 } });
        var widgets = Resolve<HUD>().healthbars;
        Assert.Equal((3, "<sprite name=cubes>3"), (bot.CurrScore, Bar().transform.Find("scores").GetComponent<TextMeshProUGUI>().text));
        Assert.Equal("3", widgets.GetComponentInChildren<OffscreenIndicator>(true).transform.Find("score").GetComponent<TextMeshProUGUI>().text);
        // In `GrabPoints` a damage pickup only adds one point to the score; the damage factor
        // stays at 1.
        player.OnPickUp(PickableType.ExtraDamage);
        Assert.Equal((1, 1f), (player.CurrScore, player.WeaponController.DamageKoeff));
    }

    [Fact]
    public void LookupsFindCarsByViewAndUnitIdAndSplitThemByTeam()
    {
        Battle();
        var player = Player();
        var ally = SpawnCar("Jeep", Team.Alpha, 1, true);
        var enemy = SpawnCar("Buggy", Team.Beta, 0, true);
        Engine.Step(0f);
        // An unknown view id such as 1 gives null rather than throwing.
        Assert.Equal((enemy, ally, null), (CarScript.GetByViewId(enemy.ViewId), CarScript.GetByUnitId(ally.UnitId), CarScript.GetByViewId(1)));
        Assert.Equal(new[] { enemy }, player.Enemies);
        // `Teammates` includes the car itself; `Enemies` holds only the other team.
        Assert.Equal(new[] { player, ally }, player.Teammates);
        Assert.Equal((true, false, true), (player.IsMainPlayer, ally.IsMainPlayer, ally.IsBot));
    }

    [Fact]
    public void TheHitBoxTurnsOnOnlyOnceNoOtherCarOverlapsIt()
    {
        Battle();
        var car = Player();
        var other = SpawnCar("Buggy", Team.Beta, 0, true);
        Engine.Step(0f);
        // With a fixed step of 10 seconds, no fixed update falls inside the next 0.3 seconds, so
        // the overlap sent to the front trigger is never cleared. The box stays off even though a
        // safe turn-on was asked for.
        Time.fixedDeltaTime = 10f;
        car.damageable.hitBox.enabled = false;
        car.damageable.hitBox.transform.Find("Front").SendMessage("OnTriggerStay", other.damageable.hitBox);
        car.TurnOnColliderSafely();
        Run(0.3f);
        Assert.False(car.damageable.hitBox.enabled);
        // Back at 0.02, the next fixed updates run without an overlap, and the hit box turns on
        // within a 0.1-second step.
        Time.fixedDeltaTime = 0.02f;
        Engine.Step(0.1f);
        Assert.True(car.damageable.hitBox.enabled);
    }

    [Fact]
    public void ResetDestroyAndMasterSwitchActOnlyOnOwnedCars()
    {
        Battle();
        var player = Player();
        var remote = Remote("Buggy", Team.Beta);
        Engine.Step(0f);
        foreach (var car in new[] { player, remote }) car.GetComponent<Rigidbody>().velocity = Vector3.forward;
        // The static reset acts only on the local car, and the remote car ignores its own reset,
        // so only the player's velocity goes to zero.
        CarScript.ResetVehicle();
        remote.ResetThisVehicle();
        Assert.Equal((Vector3.zero, Vector3.forward), (player.GetComponent<Rigidbody>().velocity, remote.GetComponent<Rigidbody>().velocity));
        player._vehicleController.enabled = false;
        // A master client switch turns the vehicle controller back on only for the owned car.
        player.OnMasterClientSwitched(PhotonNetwork.player);
        remote.OnMasterClientSwitched(PhotonNetwork.player);
        Assert.Equal((true, false), (player._vehicleController.enabled, remote._vehicleController.enabled));
        // `DestroyCar` removes only the owned car; once it is gone, `CarScript.Player` is null and
        // the remote car stays listed.
        remote.DestroyCar();
        player.DestroyCar();
        Engine.Step(0f);
        Assert.Equal((true, null), (player == null, CarScript.Player));
        Assert.Equal(new[] { remote }, CarScript.PlayersList);
        // Destroying the remote car's object directly empties the players list and removes its HUD
        // bar.
        Object.Destroy(remote.gameObject);
        Engine.Step(0f);
        Assert.Equal((0, null), (CarScript.PlayersList.Count, Bar()));
    }
}
