/*
 * Checks a car's weapon in the running battle scene: beam hit-scan and damage, beam animation, the
 * flame capsule, the firing period and reload, recoil, aiming presets and the crosshair. Battle
 * starts a match with the player's car, Car places other Jeeps at fixed spots, and Fire makes a
 * weapon shoot straight ahead, optionally firing a given shot prefab. Spawned shots are read
 * either under the weapon's current socket through Held or, once returned, under Pool. Each test
 * advances time with Engine.Step, using zero-length steps to let spawned objects start or despawn
 * without moving time.
 */
using System.Linq;
using AlteDex;
using DesertWars;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static EVP.VehicleCameraController;

// The car's weapon and its shots, the recoil, the aiming presets and the crosshair.
public class WeaponTests : SceneTest
{
    // The started battle without gravity; the player at (0,0,-10) facing +z, its socket at (0,0,-9).
    static CarScript Battle(string weapon = "Vulcan")
    {
        EnterBattle();
        // With gravity off, car heights stay fixed, so the recoil test can read the car's y drop
        // directly.
        Physics.gravity = Vector3.zero;
        var player = SpawnCar("Buggy", Team.Alpha, 0, false, weapon);
        // A zero-length step lets the new car start up before the HUD is shown and the respawn is
        // run.
        Engine.Step(0f);
        ContainerHolder.Container.Resolve<Gui>().Show<HUD>();
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0f);
        // The position is set after the respawn call, so the tests' distances are measured from
        // (0,0,-10).
        player.transform.position = new Vector3(0, 0, -10);
        return player;
    }

    // A started Jeep (1600 hit points, a box 4 m long, 1.6 m high), held as the ground would; owner 2 is another player.
    static CarScript Car(Team team, Vector3 at, bool bot = false, int owner = 1)
    {
        var car = SpawnCar("Jeep", team, 0, bot);
        car.transform.position = at;
        car.PhotonView.ownerId = owner;
        // Kinematic, so shot forces never move the box the tests measure distances to.
        car.GetComponent<Rigidbody>().isKinematic = true;
        Engine.Step(0f);
        return car;
    }

    // The weapon fires ahead, its turret controller off, with the shot effect given.
    static F3DFXController Fire(CarScript car, Component shot = null)
    {
        var weapon = car.WeaponController;
        // Replaces the weapon's private shot list with a single preset of the weapon's own type,
        // so the given prefab is the one it spawns.
        if (shot != null)
            Set(weapon, "_shots", new[] { new F3DWeaponPreset { Type = weapon.WeaponDef.WeaponType, Prefab = shot.gameObject } }.ToList());
        // With the turret controller off, the aim stays straight ahead instead of turning toward a
        // target.
        weapon.TurretController.enabled = false;
        weapon.IsShooting = true;
        return weapon;
    }

    static F3DBeam Beam(F3DFXType type = F3DFXType.Sniper)
    {
        var beam = Engine.CreatePrefab("Beam").AddComponent<F3DBeam>();
        // A material with no shader gives the line renderer something to draw with, without
        // loading any assets.
        beam.GetComponent<LineRenderer>().sharedMaterial = new Material((Shader)null);
        beam.fxType = type;
        return beam;
    }

    // Kept off, as the pool wakes a copy when it spawns it.
    static F3DFlameThrower Flame()
    {
        var flame = Engine.CreatePrefab("Flame").AddComponent<F3DFlameThrower>();
        flame.gameObject.AddComponent<ParticleSystem>();
        flame.gameObject.SetActive(false);
        // The flame's capsule test only looks at the Car layer, so the mask is set to it here.
        Set(flame, "_carsLayerMask", (LayerMask)LayerMask.GetMask("Car"));
        return flame;
    }

    /// <summary>
    /// A shot is parented under the socket while in use, so the first T below the socket is the
    /// live shot.
    /// </summary>
    static T Held<T>(F3DFXController weapon) => weapon.CurrentSocket.GetComponentInChildren<T>();

    /// <summary>
    /// Shots that have been despawned sit under the GeneratedPool object, so tests find them there
    /// by parent or by clone name.
    /// </summary>
    static Transform Pool => F3DPoolManager.Pools["GeneratedPool"].transform;

    [Fact]
    public void BeamHitScansAndDamagesByBeamType()
    {
        // The rail gun's beam meets the box at (0,0,8): 17 m of line, the impact 0.1 m off it, full damage.
        var weapon = Fire(Battle("RailGun"));
        // The Jeep's centre is at z 10 and it is 4 m long, so its near face is at z 8, 17 m from
        // the socket at z -9.
        var enemy = Car(Team.Beta, new Vector3(0, -0.5f, 10), owner: 2);
        Engine.Step(0.1f);
        var line = Object.FindObjectOfType<LineRenderer>();
        // Line points are read in the line's own space: the middle point at 3.4 and the end at 17,
        // the distance to the face.
        Assert.Equal((new Vector3(0, 0, 3.4f), new Vector3(0, 0, 17)), (line.GetPosition(1), line.GetPosition(2)));
        // The impact is placed 0.1 m short of the face: 8 - 0.1 = 7.9.
        Assert.True(new Vector3(0, 0, 7.9f) == Pool.Find("RailGunImpact(Clone)").position);
        Engine.Step(0.1f);
        Engine.Step(0f);
        // Damage is checked only after a further 0.1 s and a zero step, as 250 scaled by the
        // weapon's DamageKoeff.
        Assert.Equal(1600 - 250 * weapon.DamageKoeff, enemy.damageable.hitpoints);
    }

    [Fact]
    public void BeamAnimatesItsFramesScrollsItsTextureAndFadesItsAlpha()
    {
        // A bot's beam of three 0.04 s frames, scrolling 2 a second; the player's fading after its shot.
        var frames = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        var animated = Beam();
        (animated.BeamFrames, animated.FrameStep, animated.AnimateUV, animated.UVTime) = (frames, 0.04f, true, 2f);
        var fading = Beam();
        Set(fading, "_useLineAlpha", true);
        var player = Fire(Battle("RailGun"), fading);
        var bot = Fire(Car(Team.Alpha, new Vector3(5, 0, -10), bot: true), animated);
        Engine.Step(0f);
        // The bot's material is read through .material, the per-renderer instance whose texture
        // and offset the beam changes.
        var (line, material) = (Held<LineRenderer>(player), Held<LineRenderer>(bot).material);
        Assert.Equal((frames[0], 3), (material.mainTexture, line.positionCount));
        Engine.Step(0.04f);
        // The offset is recorded one frame in, so the next step's scroll can be measured from it.
        var offset = material.GetTextureOffset("_MainTex").x;
        // The fading line keeps its start alpha at 0 and its end alpha drops to 0.92 after the
        // first 0.04 s step.
        Assert.Equal((frames[1], 0f, 0.92f), (material.mainTexture, line.colorGradient.alphaKeys[0].alpha, line.colorGradient.alphaKeys[1].alpha));
        Engine.Step(0.04f);
        // 0.8464 is 0.92 × 0.92, so each step scales the end alpha by 0.92 again.
        Assert.Equal((frames[2], 0.8464f), (material.mainTexture, line.colorGradient.alphaKeys[1].alpha));
        // Scrolling at 2 a second over 0.04 s moves the offset by 0.08.
        Assert.Equal(offset + 0.08f, material.GetTextureOffset("_MainTex").x, 4);
    }

    [Fact]
    public void BeamTakesItsWeaponsNumbersAndATazerShotContinuesOnALiveCar()
    {
        var weapon = Fire(Battle(), Beam(F3DFXType.LaserTazer));
        var enemy = Car(Team.Beta, new Vector3(0, -0.5f, 10), owner: 2);
        Engine.Step(0.02f);
        var beam = Held<F3DBeam>(weapon);
        // MaxBeamLength 60 comes from the weapon's own numbers, and shooting continues while the
        // live enemy is targeted.
        Assert.Equal((60f, true), (beam.MaxBeamLength, weapon.IsShootingContinuing()));
        // Ended by a second without a target or the car's death.
        weapon.TurretController.TimeWithouTarget = 1f;
        Assert.False(weapon.IsShootingContinuing());
        weapon.TurretController.TimeWithouTarget = 0f;
        enemy.damageable.isAlive = false;
        Assert.False(weapon.IsShootingContinuing());
        // After shooting stops, a zero step is enough for the beam to be taken back under the
        // pool.
        weapon.IsShooting = false;
        Engine.Step(0f);
        Assert.Equal((false, Pool), (weapon.IsShootingContinuing(), beam.transform.parent));
    }

    [Fact]
    public void FlameBurnsTheEnemyCarsInItsCapsule()
    {
        var player = Battle();
        // The enemy is 7 m ahead of the player, and the ally is 2.5 m off to the side, at the same
        // distance.
        var enemy = Car(Team.Beta, new Vector3(0, 0, -3), bot: true);
        var ally = Car(Team.Alpha, new Vector3(2.5f, 0, -3), bot: true);
        Fire(player, Flame());
        // Four 0.1 s steps are run, but only two frames' damage arrives, each worth 30 × 0.1 = 3
        // of flame and 8 × 0.1 = 0.8 of burning: 7.6 in all.
        for (int i = 0; i < 4; i++) Engine.Step(0.1f);
        // Both in the capsule (10 m ahead, 1.5 m wide); sent so far: two frames of flame (30/s) and burning (8/s).
        Assert.Equal((1600 - 2 * (3 + 0.8f), true), (enemy.damageable.hitpoints, enemy.GetEffect(EffectType.DamageDot) != null));
        // The ally sits in the same capsule but takes no damage and gets no burning effect, as it
        // is on the player's team.
        Assert.Equal((1600f, null), (ally.damageable.hitpoints, ally.GetEffect(EffectType.DamageDot)));
    }

    [Fact]
    public void FlameDiesDownWhenTheFireStopsAndReturnsToThePoolASecondLater()
    {
        var weapon = Fire(Battle(), Flame());
        Engine.Step(0.1f);
        var flame = Held<F3DFlameThrower>(weapon);
        var fire = flame.GetComponent<ParticleSystem>();
        // Fired again, the same flame comes back.
        for (int i = 0; i < 2; i++)
        {
            // Playing the particles first shows that stopping fire stops them: the flame is
            // detached from the socket but stays active.
            fire.Play();
            weapon.IsShooting = false;
            Engine.Step(0.1f);
            Assert.Equal((null, false, true), (flame.transform.parent, fire.isPlaying, flame.gameObject.activeSelf));
            fire.Play();
            // After Despawn, one second passes before the flame is back in the pool and inactive;
            // its particle state is left as it was when it returned.
            flame.Despawn();
            Engine.Step(1f);
            Assert.Equal((Pool, false, true), (flame.transform.parent, flame.gameObject.activeSelf, fire.isPlaying));
            weapon.IsShooting = true;
            Engine.Step(0.1f);
        }
    }

    [Fact]
    public void TheWeaponFiresEachPeriodReloadsAnEmptyClipAndAFirearmHitsItsTarget()
    {
        var weapon = Fire(Battle());
        var enemy = Car(Team.Beta, new Vector3(0, -0.5f, 10), owner: 2);
        int shots = 0;
        weapon.WeaponShot += () => shots++;
        // A clip of two shots: one fires per 0.1 s step, and the third step starts the reload.
        weapon.ammo = 2;
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        Engine.Step(1.5f);
        // Two hits of 30; their flashes back in the pool a second later.
        Assert.Equal((2, 0, 1.5f, 1540f), (shots, weapon.ammo, weapon.reloadTimer, enemy.damageable.hitpoints));
        Assert.DoesNotContain(Pool.Cast<Transform>(), t => t.name == "VulcanFlash(Clone)" && t.gameObject.activeSelf);
        Engine.Step(1.5f);
        // After another 1.5 s the clip refills and fires once at once, leaving 99 and a reset
        // timer.
        Assert.Equal((3, 99, 0f), (shots, weapon.ammo, weapon.reloadTimer));
        // A shotgun fires its own flash.
        var shotgun = SpawnCar("Jeep", Team.Alpha, 1, false, "ShotGun");
        Engine.Step(0f);
        Fire(shotgun);
        Engine.Step(0.1f);
        Assert.Contains(Pool.Cast<Transform>(), t => t.name == "ShotGunFlash(Clone)" && t.gameObject.activeSelf);
    }

    [Fact]
    public void TheMainPlayerSwitchesTheDefaultAndSniperPresetsAndTheCameraWithFire2OrSetPreset()
    {
        var player = Battle();
        var turret = player.WeaponController.GetComponent<F3DTurret>();
        var area = ContainerHolder.Container.Resolve<RectTransform>("TargetArea").gameObject;
        (string, bool, Mode) Preset() => (turret._TurretPreset.Name, area.activeSelf, player.CameraController.mode);
        // The player starts on the Default preset, with the target area shown and the camera
        // following; a bot's preset switcher is disabled.
        Assert.Equal((("Default", true, Mode.SmoothFollow), false), (Preset(), Car(Team.Alpha, Vector3.right * 5, bot: true).GetComponent<F3DTurretPresetSwitcher>().enabled));
        // LeftAlt acts as Fire2 here; switching to Sniper hides the target area, orbits the camera
        // and turns the turret controller back on.
        Input.SetKey(KeyCode.LeftAlt, true);
        Engine.Step(0.02f);
        Assert.Equal((("Sniper", false, Mode.MouseOrbit), true), (Preset(), player.WeaponController.TurretController.enabled));
        Input.SetKey(KeyCode.LeftAlt, false);
        // From Zoom, pressing Mouse1 brings the player back to Default.
        player.GetComponent<F3DTurretPresetSwitcher>().SetPreset("Zoom");
        Engine.Step(0.02f);
        Input.SetKey(KeyCode.Mouse1, true);
        Engine.Step(0.02f);
        Assert.Equal(("Default", true, Mode.SmoothFollow), Preset());
    }

    [Fact]
    public void ShotRecoilKicksTheGunAndCarOnEachShotAndEasesTheGunBack()
    {
        // The gun 0.1 back and 0.01 off its rotation's x, the car 0.01 down and pushed back by 1; the gun eases back by dt / 0.05.
        var player = Battle();
        var pitch = player.WeaponController._view.Pitch;
        var rest = pitch.localPosition.z;
        Fire(player);
        // One 0.01 s step: the gun kicks 0.1 back, then eases by 0.01 / 0.05 = 0.2 of that,
        // leaving 0.08.
        Engine.Step(0.01f);
        Assert.Equal(rest - 0.08f, pitch.localPosition.z, 4);
        Assert.Equal((-0.01f, -0.01f), (pitch.localRotation.x, player.transform.position.y));
        Engine.Step(0.01f);
        // The second step eases another fifth, 0.08 × 0.8.
        Assert.Equal(rest - 0.08f * 0.8f, pitch.localPosition.z, 4);
        // Two 0.01 s steps of a push of 1 give a backward speed of 0.02.
        Assert.Equal(-0.02f, player.GetComponent<Rigidbody>().velocity.z);
    }

    [Fact]
    public void CrosshairShowsOneVariantPerTypeWithTheLockDrawn()
    {
        BootScene.Load();
        ContainerHolder.Container.Resolve<Gui>().Show<HUD>();
        var crosshair = Object.FindObjectOfType<Crosshair>();
        Transform Part(string name) => crosshair.transform.Find(name);
        string Shown() => string.Join(",", crosshair.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        crosshair.SetCurrentCrosshair(CrosshairType.LOCKING_SQUARE);
        crosshair.SetLockValue(0.5f);
        // At half a lock only the box shows, scaled below 2, and the target is not yet locked.
        Assert.Equal(("box", false, 2 - 0.33f), (Shown(), crosshair.TargetLocked, Part("box").localScale.x));
        crosshair.SetLockValue(0f);
        // At a lock of zero only the cantShoot mark is left.
        Assert.Equal("cantShoot", Shown());
        crosshair.SetCurrentCrosshair(CrosshairType.BEAM);
        crosshair.SetLockValue(0.4f);
        // The beam lock's fill equals the lock value.
        Assert.Equal(("cantShoot,beam,beamLock", 0.4f), (Shown(), Part("beamLock").GetComponent<Image>().fillAmount));
        crosshair.SetCurrentCrosshair(CrosshairType.SNIPER);
        crosshair.SetLockValue(0.25f);
        // With shooting disabled, cantShoot shows alongside the sniper parts, and the sniper's
        // scale is 2 - 0.25.
        crosshair.ShootingEnabled(false);
        Assert.Equal(("cantShoot,sniper,sniperCross", 1.75f), (Shown(), Part("sniper").localScale.x));
    }

    [Fact]
    public void CrosshairFollowsThePlayersWeaponAndTarget()
    {
        // The rail gun's sight; from half a lock, on the target's box as the camera sees it.
        var player = Battle("RailGun");
        var crosshair = Object.FindObjectOfType<Crosshair>().transform;
        var cantShoot = crosshair.Find("cantShoot").gameObject;
        var enemy = Car(Team.Beta, new Vector3(0, 0, 10), owner: 2);
        // Eight 0.1 s steps give the rail gun's lock time to pass half, so the sniper cross is
        // drawn on the target.
        for (int i = 0; i < 8; i++) Engine.Step(0.1f);
        var viewport = Camera.main.WorldToViewportPoint(enemy.damageable.hitBox.transform.position);
        // The crosshair's local position is the hit box's viewport point scaled to 1920 × 1080.
        Assert.Equal((true, new Vector3(viewport.x * 1920, viewport.y * 1080, 0)), (crosshair.Find("sniperCross").gameObject.activeSelf, crosshair.localPosition));
        // The enemy is 20 m away, so a MaxDistance of 15 puts it out of range and shows cantShoot.
        player.WeaponController.WeaponUpgradeDef.MaxDistance = 15;
        Engine.Step(0.02f);
        Assert.True(cantShoot.activeSelf);
        // Without a target it eases back to the target area.
        Object.Destroy(enemy.gameObject);
        Engine.Step(0f);
        var from = crosshair.position;
        Engine.Step(0.05f);
        // After 0.05 s with no target, the crosshair has moved half the way back to the target
        // area.
        Assert.Equal((false, Vector3.Lerp(from, TargetArea.instance.transform.position, 0.5f)), (cantShoot.activeSelf, crosshair.position));
    }
}
