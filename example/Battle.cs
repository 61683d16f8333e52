// The battle's objects as the scene files and prefabs hold them: the HUD on the boot's canvas, the respawn, match statistics, defeat and results screens' prefabs,
// the car prefab with its parts and widgets, and the car and weapon models (blank placeholders with the dummies the code finds).
using System.Linq;
using AlteDex;
using DesertWars;
using EVP;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using static BootScene;

/// <summary>
/// Builds the battle's objects in code, each as a prefab or a tree of child objects whose
/// serialized fields are filled by name through BootScene's Parts, Set and Child helpers. Parts
/// names each child after its field with leading underscores trimmed, so later steps find a part
/// again with transform.Find; for example, "_healthBar" becomes the child "healthBar". Car builds
/// one car prefab and then hands it to CombatParts, BotParts and WeaponParts, in an order where
/// each step reads what the earlier steps assigned. The HUD and the floating health bar both get
/// HealthPerBar and a Bars row, so they split health into the same segments.
/// </summary>
public static class BattlePrefabs
{
    /// <summary>
    /// Health per segment of the 20-segment rows that Bars builds; the HUD and the floating health
    /// bar both receive this one value.
    /// </summary>
    public const int HealthPerBar = 100;

    // The HUD under the canvas, off until it is shown. Its target frame is 800 x 600 in the middle of the screen.
    public static HUD Hud(Transform canvas)
    {
        // The HUD hangs under the boot canvas that BootScene.Build passes in, so it lives in that
        // canvas's screen-sized rect.
        var go = Child("HUD", canvas);
        go.AddComponent<RectTransform>();
        // Deactivated before any script is added, so neither the HUD nor its parts run Awake until
        // it is switched on, by which point every field set below is already in place.
        go.SetActive(false);
        // Each pair is a field and its part's type: a GameObject field gets the new child itself,
        // and any other type gets that component on a new child, so this one call makes children
        // such as "healthbars", "healthBar" and "movementButtons".
        var hud = Parts(go.AddComponent<HUD>(), "healthbars", typeof(RectTransform), "damageNumbers", typeof(RectTransform), "statsButton", typeof(GameObject),
            "scoresGroup", typeof(GameObject), "_healthBarGroup", typeof(GameObject), "_barrelCounter", typeof(GameObject), "_movementButtons", typeof(GameObject),
            "_playerScoreBackground", typeof(Image), "_enemyScoreBackground", typeof(Image), "_skirmishPanel", typeof(GameObject), "_grabPointsPanel", typeof(GameObject),
            "_skirmishDescription", typeof(TextMeshProUGUI), "_barrelCounterText", typeof(TextMeshProUGUI), "_healthBar", typeof(Image), "_barrier", typeof(Image),
            "_maxHealth", typeof(TextMeshProUGUI), "_currentHealth", typeof(TextMeshProUGUI), "_ammo", typeof(Image), "_reload", typeof(Image),
            "_timer", typeof(TextMeshProUGUI), "_statusLine", typeof(TextMeshProUGUI), "_bigText", typeof(TextMeshProUGUI), "_countdownText", typeof(TextMeshProUGUI),
            "_bigTextBG", typeof(Image), "_inactivityLine", typeof(GameObject), "_inactivityText", typeof(TextMeshProUGUI), "mainEffectIcon", typeof(Image),
            "statusProgressBar", typeof(Image), "statusProgressBarBG", typeof(CanvasGroup), "progressText", typeof(TextMeshProUGUI), "carStatusText", typeof(TextMeshProUGUI),
            "progressTextShadow", typeof(CanvasGroup), "carStatusTextShadow", typeof(CanvasGroup), "_movementJoystick", typeof(GameObject), "_controlsGroup", typeof(CanvasGroup));
        // The modes find these parts by their names.
        foreach (var (part, name) in new[] { ("skirmishPanel", "SkirmishPanel"), ("grabPointsPanel", "GrabPointsPanel"), ("statsButton", "StatisticButton") }) go.transform.Find(part).name = name;
        // The driving buttons the tutorial teaches, each pressed through its touch area.
        foreach (var button in new[] { "Accelerator", "Left" })
            Child("TouchArea", Child(button, go.transform.Find("movementButtons")).AddComponent<AxisTouchButton>().transform).AddComponent<Image>();
        // Made after Parts so that "healthBar" and "barrier" already exist and can be moved into
        // this 200 by 20 frame.
        var frame = Child("HealthFrame", go.transform).AddComponent<RectTransform>();
        frame.sizeDelta = new Vector2(200, 20);
        // SetParent with false keeps each bar's local position, rotation and scale, so both keep
        // their offsets inside the frame.
        foreach (var bar in new[] { "healthBar", "barrier" }) go.transform.Find(bar).SetParent(frame, false);
        // The events feed is its own component with its own CanvasGroup, and its three parts are
        // children of the feed rather than of the HUD root.
        var feed = Child("EventsFeed", go.transform);
        feed.AddComponent<CanvasGroup>();
        hud.EventsFeed = Parts(feed.AddComponent<EventsFeed>(), "_eventText", typeof(TextMeshProUGUI), "_eventBg", typeof(Image), "_eventIcon", typeof(Image));
        // Each tuple pairs a private colour field of the feed with its value: full red, orange
        // (red plus half green) and full blue.
        foreach (var (field, color) in new[] { ("_red", new Color(1f, 0f, 0f)), ("_orange", new Color(1f, 0.5f, 0f)), ("_blue", new Color(0f, 0f, 1f)) }) Set(hud.EventsFeed, field, color);
        // The labels over the cars, found by their tag: the target area and the crosshair.
        var labels = Child("HudLabels", go.transform);
        labels.tag = "HudLabels";
        var area = Child("TargetArea", labels.transform).AddComponent<RectTransform>();
        // Half the screen's width and height, so on a 1920 x 1080 screen the area sits at (960,
        // 540).
        area.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        area.sizeDelta = new Vector2(800, 600);
        // The target area keeps its own ammo and reload images, separate from the HUD's fields of
        // the same names.
        hud.targetArea = Parts(area.gameObject.AddComponent<TargetArea>(), "_ammoBlock", typeof(GameObject), "_ammo", typeof(Image), "_reload", typeof(Image), "_frame", typeof(Image));
        // Makes the children AmmoBar0 to AmmoBar9 under the area; Many returns their Transforms,
        // and the field takes their GameObjects.
        Set(hud.targetArea, "_ammoBars", Many<Transform>(area, "AmmoBar", 10).Select(t => t.gameObject).ToArray());
        // One pass per side builds the field names, so "player" fills _playerTeamIcons,
        // _playerTeamOnRespawn, _playerTeamCubes and _playerTeam, and "enemy" fills the matching
        // four.
        foreach (var side in new[] { "player", "enemy" })
        {
            // The panel is named playerTeam or enemyTeam and holds three slots of each kind, for
            // example Icon0 to Icon2 and Cubes0 to Cubes2.
            var panel = Child(side + "Team", go.transform).transform;
            Set(hud, "_" + side + "TeamIcons", Many<Image>(panel, "Icon", 3));
            Set(hud, "_" + side + "TeamOnRespawn", Many<Transform>(panel, "OnRespawn", 3).Select(t => t.gameObject).ToArray());
            Set(hud, "_" + side + "TeamCubes", Many<TextMeshProUGUI>(panel, "Cubes", 3));
            // The team's points text is a child of the same panel that holds its icons and cube
            // counters.
            Set(hud, "_" + side + "Team", Parts(panel.gameObject.AddComponent<TeamScore>(), "_points", typeof(TextMeshProUGUI)));
        }
        var killFeed = Child("KillFeed", go.transform).AddComponent<KillFeed>();
        // Three lines, Line0 to Line2; each is a root object with its own background image and
        // children holding the killer and victim icons.
        Set(killFeed, "_lines", Enumerable.Range(0, 3).Select(i => Child("Line" + i, killFeed.transform)).Select(line => new KillFeed.Line
        {
            Root = line, Background = line.AddComponent<Image>(), Killer = Child("Killer", line.transform).AddComponent<Image>(), Victim = Child("Victim", line.transform).AddComponent<Image>()
        }).ToArray());
        Set(hud, "_killFeed", killFeed);
        Set(hud, "_radialHealthBar", Parts(Child("RadialHealthBar", go.transform).AddComponent<RadialHealthBar>(), "_bar", typeof(Image)));
        // The HUD's private field has an underscore, while the health bar's matching field, set in
        // HealthBarPrefab, does not; both take the same value.
        Set(hud, "_healthPerBar", HealthPerBar);
        // Bars returns the layout and hands back the twenty segment objects through its out
        // parameter, and the next line stores them; this row is a child of the HUD.
        Set(hud, "_barsLayout", Bars(go.transform, out var bars));
        Set(hud, "_bars", bars);
        // A second set of AmmoBar0 to AmmoBar9, this time directly under the HUD, for the HUD's
        // own ammo field.
        Set(hud, "_ammoBars", Many<Transform>(go.transform, "AmmoBar", 10).Select(t => t.gameObject).ToArray());
        Set(hud, "_myTeamMaterial", new Material((Shader)null));
        Set(hud, "_enemyTeamMaterial", new Material((Shader)null));
        // Parts named this child "inactivityText" from the field "_inactivityText", which is why
        // Find reaches it; only this text's shared material is replaced.
        hud.transform.Find("inactivityText").GetComponent<TextMeshProUGUI>().fontSharedMaterial = new Material((Shader)null);
        var effects = Child("Effects", go.transform).transform;
        // The effect icon template sits under Effects and is switched off at once, so the template
        // itself stays hidden.
        var effectIcon = Parts(Child("EffectIcon", effects).AddComponent<EffectIcon>(), "_icon", typeof(Image), "_progress", typeof(Image));
        effectIcon.gameObject.SetActive(false);
        Set(hud, "_effectIconPrefab", effectIcon);
        // Four damage direction images, DamageDir0 to DamageDir3, straight under the HUD.
        Set(hud, "damageDirs", Many<Image>(go.transform, "DamageDir", 4));
        // The crosshair sits with the target area under the tagged labels object, not under the
        // HUD root.
        var crosshair = Child("Crosshair", labels.transform);
        crosshair.AddComponent<RectTransform>();
        // Only the crosshair's parts are set; no field set here keeps the crosshair itself, so it
        // is reached through the tree.
        Parts(crosshair.AddComponent<Crosshair>(), "cantShoot", typeof(GameObject), "cross", typeof(GameObject), "box", typeof(GameObject), "melee", typeof(GameObject),
            "sniper", typeof(GameObject), "sniperCross", typeof(GameObject), "beam", typeof(GameObject), "beamLock", typeof(Image));
        return hud;
    }

    public static GameObject RespawnScreenPrefab()
    {
        // The status container, texts, progress images and buttons, each a child named after its
        // field without the underscore.
        var prefab = ScreenPrefab<RespawnScreen>("_respawnStatusContainer", typeof(RectTransform), "_text", typeof(TextMeshProUGUI), "_bigText", typeof(TextMeshProUGUI),
            "_progressbar", typeof(Image), "_progressBar", typeof(GameObject), "_statistics", typeof(GameObject), "_paidRespawnButton", typeof(GameObject),
            "_respawnButtonText", typeof(TextMeshProUGUI), "_skirmishButton", typeof(Button));
        var screen = prefab.GetComponent<RespawnScreen>();
        // "_paidRespawnButton" is a GameObject field, so Parts gave its child no component; a
        // Button is added here.
        prefab.transform.Find("paidRespawnButton").gameObject.AddComponent<Button>();
        // A fixed offset of 300 units down from the origin, written to the screen's private field.
        Set(screen, "_respPos", new Vector3(0, -300, 0));
        return prefab;
    }

    // The match statistics: the row template, copied three times into each team's list, and the continue and menu buttons.
    public static GameObject MatchStatisticScreenPrefab()
    {
        var prefab = ScreenPrefab<MatchStatisticScreen>("_menuButton", typeof(Button), "_continueButton", typeof(Button));
        var screen = prefab.GetComponent<MatchStatisticScreen>();
        // The row template is a child of the screen prefab, so every copy carries these fourteen
        // parts with it.
        var row = Parts(Child("Row", prefab.transform).AddComponent<MatchPlayerStatistic>(), "_isCubeMode", typeof(GameObject), "_waiting", typeof(GameObject),
            "_stats", typeof(GameObject), "_selected", typeof(GameObject), "_teamBand", typeof(Image), "_icon", typeof(Image), "_nicknameText", typeof(TextMeshProUGUI),
            "_fragsText", typeof(TextMeshProUGUI), "_deathsText", typeof(TextMeshProUGUI), "_barrelsText", typeof(TextMeshProUGUI), "_carName", typeof(TextMeshProUGUI),
            "_carUpgrade", typeof(TextMeshProUGUI), "_weaponName", typeof(TextMeshProUGUI), "_weaponUpgrade", typeof(TextMeshProUGUI));
        // Green for the player's side and red for the enemy's, the same pair the floating health
        // bar gets.
        Set(row, "_playerColor", Color.green);
        Set(row, "_enemyColor", Color.red);
        Set(screen, "_playerStatsPrefab", row);
        // Each team's list is a plain child object; Container is the only member set on the team.
        Set(screen, "_greenTeam", new MatchStatisticTeam { Container = Child("GreenTeam", prefab.transform).transform });
        Set(screen, "_redTeam", new MatchStatisticTeam { Container = Child("RedTeam", prefab.transform).transform });
        return prefab;
    }

    // The car: its body and hit box with the face triggers, four wheels, the weapon's turret, the effects and the widgets it
    // spawns; the model comes from its car state.
    public static GameObject Car()
    {
        var car = Engine.CreatePrefab("Car");
        var body = car.AddComponent<Rigidbody>();
        var view = car.AddComponent<PhotonView>();
        // The hit box is a child with its own collider, so the six face triggers and the checker
        // sit apart from the Rigidbody on the root.
        var hitBox = Child("HitBox", car.transform).AddComponent<BoxCollider>();
        var checker = hitBox.gameObject.AddComponent<CollisionChecker>();
        // Each face name is also a field of the checker, so the trigger on the child "Front" goes
        // to the field Front, and likewise for all six.
        foreach (var face in new[] { "Front", "Back", "Left", "Right", "Bottom", "Top" })
        {
            var trigger = Child(face, hitBox.transform);
            trigger.AddComponent<BoxCollider>().isTrigger = true;
            Set(checker, face, trigger.AddComponent<TriggerChecker>());
        }
        var vehicle = car.AddComponent<VehicleController>();
        // Wheels in the order fl, fr, rl, rr; drive is true where the name starts with 'r', so rl
        // and rr are driven and fl and fr are not.
        vehicle.wheels = new[] { "fl", "fr", "rl", "rr" }.Select(name => new Wheel { wheelCollider = Child("WheelCollider_" + name, car.transform).AddComponent<WheelCollider>(), drive = name[0] == 'r' }).ToArray();
        var viewConfig = car.AddComponent<VehicleViewConfig>();
        // The damageable shares the root's Rigidbody and PhotonView with the other scripts below.
        var damageable = car.AddComponent<Damageable>();
        damageable.hitBox = hitBox;
        Set(damageable, "_rigidbody", body);
        Set(damageable, "_photonView", view);
        Set(damageable, "_deathEffect", Child("DeathEffect", car.transform).AddComponent<ParticleSystem>());
        // The mount points are children named without the underscore, such as "weaponLeft",
        // "taillight_right" and "headlight_left_1".
        var bodyChanger = Parts(car.AddComponent<BodyChanger>(), "_container", typeof(Transform), "_smoke", typeof(Transform), "_weaponLeft", typeof(Transform),
            "_taillight_right", typeof(Transform), "_taillight_left", typeof(Transform), "_reverse_right", typeof(Transform), "_reverse_left", typeof(Transform),
            "_headlight_right_1", typeof(Transform), "_headlight_left_1", typeof(Transform), "_brakelight_right", typeof(Transform), "_brakelight_left", typeof(Transform));
        // Assigned directly rather than through Set, with a child named in the same form as the
        // other mounts.
        bodyChanger._weaponRight = Child("weaponRight", car.transform).transform;
        Set(bodyChanger, "_vehicleController", vehicle);
        Set(bodyChanger, "_vehicleViewConfig", viewConfig);
        car.AddComponent<RigidbodyView>();
        var restore = car.AddComponent<CarRestoreScript>();
        Set(restore, "_rigidbody", body);
        Set(restore, "_minDistanceToStorePosition", 5f);
        Set(restore, "_dontStoreAfterResetDelay", 3f);
        // The gravity controller shares the same Rigidbody and PhotonView as the damageable.
        var gravity = car.AddComponent<CarGravityController>();
        Set(gravity, "_rigidbody", body);
        Set(gravity, "_photonView", view);
        var puppetWheels = car.AddComponent<PuppetWheelsController>();
        Set(puppetWheels, "_vehicleController", vehicle);
        var flares = Child("Flares", car.transform).AddComponent<CarFlaresScript>();
        // Each light list holds a single child of the Flares object.
        Set(flares, "_brakeLights", new[] { Child("BrakeLight", flares.transform) });
        Set(flares, "_rearDriveLights", new[] { Child("ReverseLight", flares.transform) });
        Set(flares, "_vehicleController", vehicle);
        var smoke = Child("Smoke", car.transform).AddComponent<CarSmokeScript>();
        // Each pair sets one smoke field by name; the particle system is added to the smoke child
        // while the array is built, so it exists before Set stores it. Speed runs from 1 to 5,
        // size from 0.5 to 2 and emission from 5 to 30.
        foreach (var (field, value) in new (string, object)[] { ("_photonView", view), ("_rigidbody", body), ("_vehicleController", vehicle),
            ("_particleSystem", smoke.gameObject.AddComponent<ParticleSystem>()), ("_idleColor", Color.gray), ("_loadedColor", Color.black), ("_accelerationCoeff", 0.1f),
            ("SpeedMin", 1f), ("SpeedMax", 5f), ("SizeMin", 0.5f), ("SizeMax", 2f), ("EmitMin", 5f), ("EmitMax", 30f) })
            Set(smoke, field, value);
        // The audio child is both the _vehicleAudio object and the host of the VehicleAudio
        // script, and both are set on CarScript below.
        var audio = Child("Audio", car.transform);
        var nickname = car.AddComponent<OwnerNicknameHolder>();
        // The turret is made before CarScript exists, so its controller's _carScript is filled in
        // just after CarScript is added.
        var turret = Turret(car.transform, view);
        var carScript = car.AddComponent<CarScript>();
        Set(turret.GetComponent<F3DPlayerTurretController2>(), "_carScript", carScript);
        // WeaponParts later reads the weapon back through this property.
        carScript.WeaponController = turret;
        carScript.damageable = damageable;
        // The shield is a renderer on its own child, switched off at build time.
        carScript.shieldEffect = Effect(car.transform, "Shield");
        carScript.shieldEffect.enabled = false;
        Set(carScript, "_vehicleController", vehicle);
        // _wheelColliders follows the wheels' order, fl, fr, rl, rr; _disableOnPuppet holds only
        // the VehicleController; each spawner is a child named after its widget, such as
        // HealthBarSpawner.
        foreach (var (field, value) in new (string, object)[] { ("_rigidbody", body), ("_wheelColliders", vehicle.wheels.Select(w => w.wheelCollider).ToArray()),
            ("healEffect", Child("HealEffect", car.transform).AddComponent<ParticleSystem>()), ("fireEffect", Child("FireEffect", car.transform).AddComponent<ParticleSystem>()),
            ("speedEffect", Effect(car.transform, "SpeedEffect")), ("_nicknameHolder", nickname), ("_vehicleAudio", audio),
            ("_vehicleAudioScript", audio.AddComponent<VehicleAudio>()), ("_vehicleDamage", car.AddComponent<VehicleDamage>()),
            ("_healthbarSpawner", Spawner(car.transform, HealthBarPrefab())), ("_targetMarkerSpawner", Spawner(car.transform, TargetMarkerPrefab())),
            ("_targetOffscreenIndicatorSpawner", Spawner(car.transform, OffscreenIndicatorPrefab())), ("_disableOnPuppet", new Behaviour[] { vehicle }),
            ("_carGravityController", gravity), ("ShadowProjector", Child("ShadowProjector", car.transform).AddComponent<Projector>()), ("_puppetWheels", puppetWheels),
            ("_carRestoreScript", restore) })
            Set(carScript, field, value);
        // These run last because CombatParts reads carScript.damageable and WeaponParts reads
        // carScript.WeaponController, and both are assigned above.
        CombatParts(car, carScript);
        BotParts(car);
        WeaponParts(carScript);
        return car;
    }

    // The ramming script with a debris burst per car type and the impact sparks, the in-air stabiliser, and the dropping of carried boxes.
    static void CombatParts(GameObject car, CarScript carScript)
    {
        var collisions = car.AddComponent<CarCollisionScript>();
        // One effect per value of CarType, each with its own debris prefab named after that value
        // with "Debris" appended, so a new CarType value gets an entry here with no other change.
        collisions.Effects = System.Enum.GetValues(typeof(CarType)).Cast<CarType>().Select(type => new CarCollisionEffect { CarType = type, Effect = Debris(type + "Debris") }).ToArray();
        // The collision script is given a minimum relative speed of 3 and a cooldown of 0.5.
        collisions.MinRelativeSpeed = 3f;
        collisions.Cooldown = 0.5f;
        Set(collisions, "_carScript", carScript);
        // The sparks are a separate prefab, not a child of the car, and only their Transform is
        // stored.
        Set(collisions, "_collisionEffect2", Engine.CreatePrefab("Sparks").AddComponent<ParticleSystem>().transform);
        var stabilizer = car.AddComponent<FlightStabilizer>();
        // The stabiliser reads the damageable that Car set on CarScript before calling this
        // method.
        foreach (var (field, value) in new (string, object)[] { ("_damageable", carScript.damageable), ("_springConstant", 2f), ("_dampingCoeff", 0.5f), ("_gravityMultiplier", 0.6f) })
            Set(stabilizer, field, value);
        Set(car.AddComponent<PickupDropOnDestroy>(), "_carScript", carScript);
    }

    static Transform Debris(string name)
    {
        var debris = Engine.CreatePrefab(name).AddComponent<ParticleSystem>();
        // Burst index 0 fires at time 0 and emits between 10 and 20 particles.
        debris.emission.SetBurst(0, new ParticleSystem.Burst(0f, 10, 20));
        return debris.transform;
    }

    // The bot's driver and path follower, authored off: the same car serves the player, and a bot's mind turns them on.
    static void BotParts(GameObject car)
    {
        car.AddComponent<VehicleBotInput>().enabled = false;
        // The Seeker stays enabled; only the driving input and the path follower are switched off.
        car.AddComponent<Seeker>();
        car.AddComponent<VehiclePath>().enabled = false;
    }

    // The weapon's shots (the Vulcan's and the shotgun's flashes, the rail gun's one-shot beam) and impacts, its recoil, and the aiming presets the
    // player switches between: the target area on (Default) or off (Sniper), the turret controller aiming in both.
    static void WeaponParts(CarScript car)
    {
        // The weapon controller that Turret built, read through the CarScript that Car filled.
        var weapon = car.WeaponController;
        var beam = Engine.CreatePrefab("RailGunBeam").AddComponent<F3DBeam>();
        beam.GetComponent<LineRenderer>().sharedMaterial = new Material((Shader)null);
        (beam.fxType, beam.OneShot, beam.beamScale, beam.fxOffset) = (F3DFXType.RailGun, true, 1f, 0.1f);
        Set(beam, "_useLineAlpha", true);
        // Three shots keyed by weapon type: the Vulcan and the shotgun use plain flash prefabs,
        // and the rail gun reuses the beam built above as its shot.
        Set(weapon, "_shots", new[] { (F3DFXType.Vulcan, Engine.CreatePrefab("VulcanFlash")), (F3DFXType.ShotGun, Engine.CreatePrefab("ShotGunFlash")), (F3DFXType.RailGun, beam.gameObject) }
            .Select(shot => new F3DWeaponPreset { Type = shot.Item1, Prefab = shot.Item2 }).ToList());
        Set(weapon, "_sniperImpact", Engine.CreatePrefab("SniperImpact").transform);
        Set(weapon, "_railgunImpact", Engine.CreatePrefab("RailGunImpact").transform);
        // Recoil sits on the turret object. The gun recoils 0.1 across and 0.01 up, and the car
        // recoils 1 across and 0.01 up.
        var recoil = weapon.gameObject.AddComponent<ShotRecoil>();
        foreach (var (field, value) in new[] { ("_gunRecoilHorizontal", 0.1f), ("_gunRecoilVertical", 0.01f), ("_carRecoilHorizontal", 1f), ("_carRecoilVertical", 0.01f) })
            Set(recoil, field, value);
        var controller = weapon.TurretController;
        // The switcher sits on the car root, not on the turret.
        var switcher = car.gameObject.AddComponent<F3DTurretPresetSwitcher>();
        Set(switcher, "_carScript", car);
        Set(switcher, "_turret", weapon.GetComponent<F3DTurret>());
        // Both presets use the same turret controller and differ only in TargetAreaActive; index 0
        // is Default and index 1 is Sniper.
        Set(switcher, "_presets", new[] { ("Default", true), ("Sniper", false) }
            .Select(preset => new F3DTurretPreset { Name = preset.Item1, TargetAreaActive = preset.Item2, TurretController = controller }).ToArray());
        Set(switcher, "_turretControllers", new Behaviour[] { controller });
    }

    /// <summary>
    /// A named child of the car with a MeshRenderer, used for the shield and for the speed effect.
    /// </summary>
    static Renderer Effect(Transform car, string name)
    {
        var renderer = Child(name, car).AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material((Shader)null);
        return renderer;
    }

    // The weapon's turret with a model for each weapon: the turret controller aims it and the weapon controller fires from it.
    static F3DFXController Turret(Transform car, PhotonView view)
    {
        // The turret is a child of the car, and every weapon component below sits on this one
        // object.
        var go = Child("Turret", car);
        var weaponView = go.AddComponent<F3DWeaponView>();
        // One model per weapon type, in the order Vulcan, ShotGun, RailGun, the same order as the
        // shots listed in WeaponParts.
        weaponView.Presets = new[] { F3DFXType.Vulcan, F3DFXType.ShotGun, F3DFXType.RailGun }.Select(type => new F3DWeaponPreset { Type = type, Prefab = WeaponModel(type) }).ToList();
        var turret = go.AddComponent<F3DTurret>();
        Set(turret, "_view", weaponView);
        var weapon = go.AddComponent<F3DFXController>();
        weapon._view = weaponView;
        var controller = go.AddComponent<F3DPlayerTurretController2>();
        weapon.TurretController = controller;
        // The aiming target is a child of the turret, and the controller shares the car's
        // PhotonView.
        Set(controller, "_target", Child("Target", go.transform).transform);
        Set(controller, "_photonView", view);
        Set(controller, "fxController", weapon);
        Set(controller, "turret", turret);
        return weapon;
    }

    static GameObject WeaponModel(F3DFXType type)
    {
        // Named after the weapon type, so the models are Vulcan, ShotGun and RailGun.
        var model = Engine.CreatePrefab(type.ToString());
        model.AddComponent<HitChance>();
        // The chain is model, then yaw, then pitch, then shootslot1, so turning yaw carries pitch
        // and the muzzle with it; the muzzle sits one unit forward of pitch.
        var pitch = Child("pitch", Child("yaw", model.transform).transform);
        Child("shootslot1", pitch.transform).transform.localPosition = new Vector3(0, 0, 1);
        return model;
    }

    // A car model: the body with its mesh's box, the wheel, camera and accessory dummies, and the box that sizes the hit box.
    public static GameObject CarModel(string name)
    {
        var model = Engine.CreatePrefab(name);
        var renderer = model.AddComponent<SkinnedMeshRenderer>();
        // The mesh carries only bounds: centred at y 0.8 with a size of 2 x 1.6 x 4, it spans x -1
        // to 1, y 0 to 1.6 and z -2 to 2, so the model stands on its origin.
        renderer.sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0, 0.8f, 0), new Vector3(2, 1.6f, 4)) };
        var material = new Material((Shader)null) { color = Color.white };
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        renderer.sharedMaterial = material;
        // The wheel dummies sit 0.9 to either side, 1.3 ahead or behind, at height 0.4, inside the
        // 2 x 4 footprint; the camera dummy is 6 behind and 2 up; the wheel names match the car's
        // fl, fr, rl, rr.
        foreach (var (dummy, position) in new[] { ("fl", new Vector3(-0.9f, 0.4f, 1.3f)), ("fr", new Vector3(0.9f, 0.4f, 1.3f)), ("rl", new Vector3(-0.9f, 0.4f, -1.3f)),
            ("rr", new Vector3(0.9f, 0.4f, -1.3f)), ("camera", new Vector3(0, 2, -6)), ("smoke", new Vector3(0.5f, 0.5f, -2)), ("gun_right", new Vector3(0, 1.6f, 0)) })
            Child(dummy, model.transform).transform.localPosition = position;
        // The box has the same centre and size as the mesh bounds, so both enclose the same
        // volume.
        var box = Child("Box", model.transform).AddComponent<BoxCollider>();
        box.transform.localPosition = new Vector3(0, 0.8f, 0);
        box.size = new Vector3(2, 1.6f, 4);
        return model;
    }

    static WidgetSpawner Spawner(Transform car, GameObject widget)
    {
        // Named after the widget, so the widget HealthBar gives the child HealthBarSpawner.
        var spawner = Child(widget.name + "Spawner", car).AddComponent<WidgetSpawner>();
        Set(spawner, "_widgetPrefab", widget);
        return spawner;
    }

    static GameObject HealthBarPrefab()
    {
        var prefab = Engine.CreatePrefab("HealthBar");
        // The floating bar follows its car through AlignToWorldObject.
        prefab.AddComponent<AlignToWorldObject>();
        var bar = Parts(prefab.AddComponent<HealthBar>(), "ContentCanvasGroup", typeof(CanvasGroup), "DisconnectCanvasGroup", typeof(CanvasGroup), "_distanceLabel", typeof(TextMeshProUGUI),
            "_targetName", typeof(TextMeshProUGUI), "_scores", typeof(TextMeshProUGUI), "_health", typeof(Image), "_barrier", typeof(Image), "_floatingCombatTextPrefab", typeof(TextMeshProUGUI));
        // The same 20-segment row as the HUD, this time as a child of the health bar prefab.
        Set(bar, "_barsLayout", Bars(prefab.transform, out var bars));
        Set(bar, "_bars", bars);
        Set(bar, "healthPerBar", HealthPerBar);
        Set(bar, "_allyColor", Color.green);
        Set(bar, "_enemyColor", Color.red);
        // A straight line from (0, 0) to (1, 1), so on that range the output equals the input.
        Set(bar, "_highDamageCurve", AnimationCurve.Linear(0, 0, 1, 1));
        Set(bar, "_tweenSpeed", 2f);
        return prefab;
    }

    static GameObject TargetMarkerPrefab()
    {
        var prefab = Engine.CreatePrefab("TargetMarker");
        prefab.AddComponent<AlignToWorldObject>();
        Parts(prefab.AddComponent<TargetMarker>(), "_locked", typeof(GameObject), "_lockAmount", typeof(Image));
        return prefab;
    }

    static GameObject OffscreenIndicatorPrefab()
    {
        var prefab = Engine.CreatePrefab("OffscreenIndicator");
        Parts(prefab.AddComponent<OffscreenIndicator>(), "_content", typeof(GameObject), "_arrow", typeof(RectTransform), "_score", typeof(TextMeshProUGUI));
        return prefab;
    }

    // A row of health segments, 20 of them, 400 wide.
    static HorizontalLayoutGroup Bars(Transform parent, out GameObject[] bars)
    {
        var layout = Child("Bars", parent).AddComponent<RectTransform>();
        layout.sizeDelta = new Vector2(400, 20);
        // Bar0 to Bar19 under the row; Many adds an Image to each, and their GameObjects are
        // handed back through the out parameter.
        bars = Many<Image>(layout, "Bar", 20).Select(bar => bar.gameObject).ToArray();
        return layout.gameObject.AddComponent<HorizontalLayoutGroup>();
    }

    static T[] Many<T>(Transform parent, string name, int count) where T : Component
    {
        // Children are named by name plus index, such as AmmoBar0 to AmmoBar9. For Transform, the
        // child's own Transform is returned, because every GameObject already has one; other types
        // are added fresh.
        return Enumerable.Range(0, count).Select(i => Child(name + i, parent)).Select(go => go.GetComponent<T>() ?? go.AddComponent<T>()).ToArray();
    }

    // The screen over a lost match, with its animator.
    public static GameObject DefeatScreen()
    {
        var prefab = ScreenPrefab<DefeatScreen>();
        // The defeat screen gets an Animator on its root and no other parts.
        prefab.AddComponent<Animator>();
        return prefab;
    }

    // The results after a battle: the four stars, the reward rows with their premium twins, the car and weapon, the match's counts,
    // the king chest's counter, slider, pulses and button, the three premium stars, the experience bar, and the premium and plain
    // halves, faded and masked by the premium state.
    public static GameObject ResultsScreen()
    {
        // Every pair becomes a child named without the underscore, which is how kingChestCounter
        // and kingChestIcon are found below.
        var prefab = ScreenPrefab<ResultsScreen>("_victoryStar", typeof(GameObject), "_fragsStar", typeof(GameObject), "_pickupsStar", typeof(GameObject),
            "_mvpStar", typeof(GameObject), "_crate", typeof(GameObject), "_premiumDefaultCrateGo", typeof(GameObject), "_premiumCrateGo", typeof(GameObject),
            "_premiumIngameGo", typeof(GameObject), "_premiumRealGo", typeof(GameObject), "_ingameRewardGo", typeof(GameObject), "_premiumChestMoneyGo", typeof(GameObject),
            "_premiumAdsCrateGo", typeof(GameObject), "_chestMoneyGo", typeof(GameObject), "_isCubeMode", typeof(GameObject), "_victory", typeof(GameObject),
            "_defeat", typeof(GameObject), "_pickups", typeof(GameObject), "_mvp", typeof(GameObject), "_cooldownBlocker", typeof(GameObject),
            "_getPremiumButton", typeof(GameObject), "_maskUnderline", typeof(GameObject), "_maskUnderline_forPremBlock", typeof(GameObject),
            "_kingChestButton", typeof(Button), "_receiveButton", typeof(Button), "_receiveWithPremiumButton", typeof(Button), "_carName", typeof(TextMeshProUGUI),
            "_weaponName", typeof(TextMeshProUGUI), "_upgrade", typeof(TextMeshProUGUI), "_upgradeText", typeof(TextMeshProUGUI), "_deaths", typeof(TextMeshProUGUI),
            "_kills", typeof(TextMeshProUGUI), "_barrels", typeof(TextMeshProUGUI), "_ingame", typeof(TextMeshProUGUI), "_ingamePremium", typeof(TextMeshProUGUI),
            "_realPremium", typeof(TextMeshProUGUI), "_chestMoney", typeof(TextMeshProUGUI), "_chestMoneyPremium", typeof(TextMeshProUGUI),
            "_victoryCount", typeof(TextMeshProUGUI), "_adsBtnText", typeof(TextMeshProUGUI), "_premiumAdsBtnText", typeof(TextMeshProUGUI),
            "_expTxt", typeof(TextMeshProUGUI), "_earnedExpTxt", typeof(TextMeshProUGUI), "_cooldownText", typeof(TextMeshProUGUI),
            "_kingChestCounter", typeof(TextMeshProUGUI), "_icon", typeof(Image), "_kingChestIcon", typeof(Image), "_lastExpSld", typeof(Image),
            "_earnedExpSld", typeof(Image), "_premiumGroup", typeof(CanvasGroup), "_noPremiumGroup", typeof(CanvasGroup), "_maskBG", typeof(Image),
            "_maskBG_forPremBlock", typeof(Image), "_maskPremium", typeof(Image), "_maskPremium_forPremBlock", typeof(Image), "_kingChestSlider", typeof(Slider));
        var screen = prefab.GetComponent<ResultsScreen>();
        // Three images, PremiumStar0 to PremiumStar2, each given its own pulse in the same order.
        var premiumStars = Many<Image>(prefab.transform, "PremiumStar", 3);
        Set(screen, "_premiumStars", premiumStars);
        Set(screen, "_premiumStarsTweens", premiumStars.Select(Pulse).ToArray());
        // The counter's and the icon's pulses go on the children Parts made, found by their
        // trimmed names.
        Set(screen, "_kingStarTween", Pulse(prefab.transform.Find("kingChestCounter")));
        Set(screen, "_kingChestTween", Pulse(prefab.transform.Find("kingChestIcon")));
        Set(screen, "_kingChestActiveColor", new Color(1f, 0.85f, 0.2f));
        // The dimmed opacity, 0.3 of full, written to the screen's field.
        Set(screen, "_transparentCanvasGroupAlpha", 0.3f);
        return prefab;
    }

    // A one-shot pulse of the part's picture and a glow behind it, off until the screen plays it.
    static TweenAnimation Pulse(Component part)
    {
        // The pulse's target and glow are new children of the part itself, named target and
        // effect.
        var pulse = Parts(part.gameObject.AddComponent<TweenAnimation>(), "_target", typeof(RectTransform), "_effect", typeof(RectTransform));
        // Out in 0.2 s and back in 0.15 s.
        Set(pulse, "_duration", 0.2f);
        Set(pulse, "_backDuration", 0.15f);
        pulse.enabled = false;
        return pulse;
    }
}
