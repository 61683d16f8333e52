/*
 * Runs one networked combat car. It spawns the car from Photon instantiation data, applies its
 * weapon and upgrade stats, drives its skill and pickup timers, tracks status effects, and handles
 * death and respawn. OnPhotonInstantiate feeds SpawnCar, which applies the car state and places
 * the car through SetupSpawn; SetupSpawn also restarts the skill coroutine on every respawn.
 * Effects live in currentEffects and go through AddEffect and RemoveEffect, which keep the fire
 * and repair flags and the main player's HUD in step; those two flags are streamed to other
 * clients. Static members such as Player, PlayersList and the events are shared by all cars. Start
 * adds each car to PlayersList and OnDestroy removes it, while OnDeath starts ResetAfterDeath to
 * clear the car, wait and respawn it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using EVP;
using UnityEngine;
using UnityEngine.SceneManagement;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using Debug = UnityEngine.Debug;

public partial class CarScript : Photon.PunBehaviour
{
    /// <summary>
    /// The local human player's car. Start sets it and OnDestroy clears it; it stays null when the
    /// local player has no car, so readers check it first.
    /// </summary>
    public static CarScript Player;
    /// <summary>
    /// The local player's team, copied in Start. ApplyCarState and CheckForVisibility compare other
    /// cars against it to tell allies from enemies.
    /// </summary>
    public static Team PlayerTeam;
    /// <summary>
    /// Raised once from Start when the local player's car is ready, after Player and PlayerTeam are
    /// set.
    /// </summary>
    public static event System.Action PlayerCarLoaded;
    /// <summary>
    /// Raised from OnDeath with the killer's id and the car that died.
    /// </summary>
    public static event System.Action<int, CarScript> CarDeath;
    /// <summary>
    /// Raised at the end of ResetAfterDeath, after the car has been placed at its spawn point and
    /// its damageable reset.
    /// </summary>
    public static event System.Action<CarScript> CarReset;
    // The seconds a dead car waits before it respawns.
    public const int ResetAfterDeathTime = 10;

    public AlteDex.F3DFXController WeaponController;
    public Damageable damageable;
    public Renderer shieldEffect;
    [SerializeField] internal VehicleController _vehicleController;

    public Team Team;
    public int UnitId;
    public int CurrScore;
    public float Health;
    public float Barrier;
    /// <summary>
    /// Seconds the main player's car has had no grounded wheel; Update grows it in the air and sets
    /// it back to 0 on landing.
    /// </summary>
    public float FlightTimer;
    /// <summary>
    /// Extra ram damage that ChargeForRamBoost sets once the ram charge is full; OnRam sets it back
    /// to 0.
    /// </summary>
    public float RamDamageBoost;
    public bool IsInvincible;
    /// <summary>
    /// Together with FlightTimer, this decides in Update whether a long flight counts as a
    /// flight-damage result on landing.
    /// </summary>
    public bool DealtDamageInAir;
    public bool LeavedFromForceField;
    public SkillType CarSkillType;

    /// <summary>
    /// Exposes the inherited photonView under a property name used throughout this class.
    /// </summary>
    public PhotonView PhotonView => photonView;

    [SerializeField] private Rigidbody _rigidbody;
    [SerializeField] private WheelCollider[] _wheelColliders;
    [SerializeField] private ParticleSystem healEffect;
    [SerializeField] private ParticleSystem fireEffect;
    [SerializeField] private Renderer speedEffect;
    [SerializeField] private OwnerNicknameHolder _nicknameHolder;
    [SerializeField] private GameObject _vehicleAudio;
    [SerializeField] private VehicleAudio _vehicleAudioScript;
    [SerializeField] private VehicleDamage _vehicleDamage;
    [SerializeField] private WidgetSpawner _healthbarSpawner;
    [SerializeField] private WidgetSpawner _targetMarkerSpawner;
    [SerializeField] private WidgetSpawner _targetOffscreenIndicatorSpawner;
    [SerializeField] private Behaviour[] _disableOnPuppet;
    [SerializeField] private CarGravityController _carGravityController;
    [SerializeField] private Projector ShadowProjector;
    [SerializeField] private PuppetWheelsController _puppetWheels;
    [SerializeField] private CarRestoreScript _carRestoreScript;

    [Inject] private ExperienceModule _experienceModule;
    [Inject] private SpawnPointsRegistry _spawnPoints;
    [Inject] private AbilitiesSettings _abilitiesSettings;
    [Inject] private HUD _hud;
    [Inject] private BattleResultsCollector _battleResultsCollector;
    [Inject] private ScoreboardStateHolder _scoreboardStateHolder;
    [Inject] private Gui _gui;
    [Inject] private LocalizationData _localizationData;

    private LordaraLib.SharedLogic.Definitions _definitions;
    private BodyChanger _bodyChanger;
    private RigidbodyView _rigidbodyView;
    private CollisionChecker _collisionChecker;
    private VehicleCameraController camController;
    private AuraEffect aura;
    private BotBrain _botBrain;
    private CarFlaresScript _carFlares;
    private HealthBar _healthbar;
    private OffscreenIndicator _offscreenIndicator;

    private int _spawnPointIndex;
    private CarType _carType;
    private bool _isBot;
    private bool isOnFire;
    private bool isHealed;
    private bool _isAbilityInitialized;
    /// <summary>
    /// Set to false while Invincibility runs and during its cooldown, so TryApplyInvinsibility
    /// cannot start a second one.
    /// </summary>
    private bool _isInvulReady = true;
    private bool _isInvisible;
    private bool wasShadowCasterEnabled;
    private bool _isNearBoomBoxSound;

    /// <summary>
    /// Time of the last received network update; UpdateHealthBar shows a remote human's disconnect
    /// overlay once this is more than one second old.
    /// </summary>
    private float _lastSerializeTime;
    /// <summary>
    /// Fraction of the damage-boost charge, where 1 means ready; OnDamageDealt adds to it and
    /// ChargeForDamageBoost spends it and resets it to 0.
    /// </summary>
    private float damageBoostCharge;
    /// <summary>
    /// The skill's ChargeTarget, which divides each hit's share of charge; a larger target needs
    /// more damage.
    /// </summary>
    private float damageBoostChargeTarget;
    /// <summary>
    /// Seconds left on the picked-up damage bonus. OnPickUp resets it to extend a running bonus
    /// instead of starting a second one.
    /// </summary>
    private float extraDamageTime;
    /// <summary>
    /// Last values pushed to the health bar widget, so UpdateHealthBar writes to it only when
    /// something changed.
    /// </summary>
    private float _lastRelativeHealthValue;
    private float _lastBarrierValue;
    private int _lastMaxHealth;
    /// <summary>
    /// Seconds until respawn. ResetAfterDeath counts it down, and the ResetTimer RPC sets it to 0
    /// to end the wait at once.
    /// </summary>
    private float _timeUntilRespawn;
    /// <summary>
    /// The damage multiplier after upgrade and bot scaling, saved by ApplyCarState so
    /// SetupAbilities can restore it on each spawn.
    /// </summary>
    private float _baseDamageKoeff;

    /// <summary>
    /// Handles kept so each coroutine can be stopped before it is restarted, which prevents two
    /// copies running at once.
    /// </summary>
    private Coroutine _carAbilityCoroutine;
    private Coroutine _barrierCoroutine;
    private Coroutine shieldAnimation;
    private Coroutine _resetAfterDeath;
    private Coroutine _slowdownCoroutine;

    private Effect chargedExtraDmgEffect;
    private Effect chargedExtraRamDmgEffect;
    private Effect extraDmgEffect;
    private Effect IncreaseSpeedEffect;

    /// <summary>
    /// Renderers that CheckForVisibility turned off to hide an enemy car; only these are turned
    /// back on when the car reappears, so renderers that were already off stay off.
    /// </summary>
    private List<Renderer> _disabledRenderers = new List<Renderer>();

    public Effect AddBarrierPointsEffect;

    /// <summary>
    /// Starts with an empty handler, so OnDestroy can raise it without checking for null.
    /// </summary>
    public static event System.Action<CarScript> OnCarScriptDestroyed = car => { };

    /// <summary>
    /// Every car currently in a match, shared by all instances. Start adds to it (except in the
    /// Main scene) and OnDestroy removes from it; lookups and area checks scan it.
    /// </summary>
    public static List<CarScript> PlayersList = new List<CarScript>();

    /// <summary>
    /// Entries whose Time the main player's Update counts down each frame; an entry is dropped once
    /// it reaches zero.
    /// </summary>
    public static List<RecentlyDamagedPlayer> RecentlyDamagedPlayers = new List<RecentlyDamagedPlayer>();

    /// <summary>
    /// When true, the local player's own car is driven by a BotBrain instead of getting standard
    /// input in Start.
    /// </summary>
    public static bool PlayerControlledByAI = false;

    private CarSmokeScript _carSmoke;

    /// <summary>
    /// Finds the smoke child on first use, including inactive children, and caches it.
    /// </summary>
    CarSmokeScript CarSmoke
    {
        get
        {
            if (_carSmoke == null)
            {
                _carSmoke = gameObject.GetComponentInChildren<CarSmokeScript>(true);
            }

            return _carSmoke;
        }
    }

    public List<Effect> currentEffects = new List<Effect>();
    /// <summary>
    /// Starts at int.MaxValue, so in practice the car never runs out. OnDeath decrements it and
    /// respawns only while it stays above zero.
    /// </summary>
    public int Lives = int.MaxValue;

    private LordaraLib.SharedLogic.Modules.WeaponsModule _weaponsModule;
    private CarsModule _carsModule;

    public EVP.VehicleCameraController CameraController
    {
        get => camController;
    }

    public TargetSelector TargetSelector
    {
        get { return WeaponController.TurretController.TargetSelector; }
        set { WeaponController.TurretController.TargetSelector = value; }
    }

    /// <summary>
    /// True when no wheel collider touches the ground, which includes jumps and flips.
    /// </summary>
    public bool IsCarFlying => _wheelColliders.Any(w => w.isGrounded) == false;

    /// <summary>
    /// A flight counts as long after 0.75 seconds in the air.
    /// </summary>
    public bool IsCarFlyingForLong => FlightTimer > 0.75f;

    public CarUpgradeDef _upgradeDef = new CarUpgradeDef();

    /// <summary>
    /// Fills the [Inject] fields before anything else and caches sibling components; the collision
    /// checker sits on the damageable's hit box object.
    /// </summary>
    void Awake()
    {
        ContainerHolder.Container.BuildUp(this);

        _bodyChanger = GetComponent<BodyChanger>();
        _rigidbodyView = GetComponent<RigidbodyView>();
        _collisionChecker = damageable.hitBox.GetComponent<CollisionChecker>();

        // Rigidbody interpolation is switched off on iPhone builds and on elsewhere.
        _rigidbody.interpolation = Application.platform != RuntimePlatform.IPhonePlayer
            ? RigidbodyInterpolation.Interpolate
            : RigidbodyInterpolation.None;
    }

    /// <summary>
    /// Entry point on every client when Photon creates the car. instantiationData must hold, in
    /// order, the MessagePack-serialized CarState bytes, the Team, the spawn point index and the
    /// bot flag.
    /// </summary>
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);

        Debug.LogWarning("OnPhotonInstantiate carscript");

        var data = this.PhotonView.instantiationData;
        var protoCarState = (byte[]) data[0];
        var carState = MessagePack.MessagePackSerializer.Deserialize<CarState>(protoCarState);
        Team team = (Team) data[1];
        int spawnPointIndex = (int) data[2];
        bool isBot = (bool) data[3];


        SpawnCar(carState, team, spawnPointIndex, isBot);

        // The heal and fire particle emitters are sized from the body's bounding box after
        // SpawnCar, because the body depends on the applied car state.
        var bounds = _bodyChanger.GetBoundingBox();
        ParticleSystem.ShapeModule emitterParams = healEffect.shape;
        emitterParams.scale = new Vector3(bounds.size.y, bounds.size.x, 1);

        emitterParams = fireEffect.shape;
        emitterParams.scale = new Vector3(bounds.size.y, bounds.size.x, 1);

        
        // Moves the car and all its children, inactive ones included, onto the Car layer.
        var layer = LayerMask.NameToLayer("Car");
        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
           

        foreach (Transform tr in transforms)
        {
            tr.gameObject.layer = layer;
        }

        // Human cars are identified by their owner's actor number and bots by their view id.
        // Scores and GetByUnitId look cars up by this value.
        UnitId = !isBot ? PhotonView.OwnerActorNr : PhotonView.viewID;
        

        _nicknameHolder.Init(this);
    }

    /// <summary>
    /// Records spawn settings, applies the car state to the body and then to the stats, and finally
    /// places the car. The weapon pool is grown only after ApplyCarState has set WeaponDef.
    /// </summary>
    public void SpawnCar(CarState carState, Team team, int spawnPointIndex = 0, bool isBot = false)
    {
        _spawnPointIndex = spawnPointIndex;
        Team = team;
        _isBot = isBot;
        if (_isBot)
        {
            // Bot objects are renamed with their view id so each one has a distinct name.
            name = "BOT_" + photonView.viewID;
        }
        _bodyChanger.ApplyCarState(carState);
        ApplyCarState(carState);

        WeaponController.IncrementPooledObjects(WeaponController.WeaponDef.WeaponType);

        // Runs after the body is applied, so it sees the materials of the chosen body.
        _bodyChanger.LocateMaterialsToFade();
        SetupSpawn();
    }

    /// <summary>
    /// Places the car at its team's spawn point and restarts its abilities. Called on first spawn,
    /// on each respawn, before a match, and for remote cars from damageable.OnDestroyObject.
    /// </summary>
    private void SetupSpawn()
    {
        var spawnpoint = _spawnPoints.GetSpawnPoint(Team, _spawnPointIndex);
        transform.position = spawnpoint.position;
        transform.rotation = spawnpoint.rotation;

        // Both transform and rigidbody are set, so the physics step does not pull the car back to
        // its old pose; Teleport then lets the network view treat the jump as a teleport.
        _rigidbody.position = spawnpoint.position;
        _rigidbody.rotation = spawnpoint.rotation;

        _rigidbodyView.Teleport();
        
        // Clears leftover driving input so the car does not drive off or brake at the new spawn.
        _vehicleController.throttleInput = 0;
        _vehicleController.brakeInput = 0;
        _vehicleController.steerInput = 0;

        // The spawn point registry sets collision ignoring for this car according to its team.
        _spawnPoints.SetupIgnoreCollision(gameObject, Team);

        LeavedFromForceField = false;

        // Abilities are reset on each spawn; SetupAbilities returns at once on cars this client
        // does not own.
        SetupAbilities();
    }

    /// <summary>
    /// Streams the fire flag, the heal flag and the target's view id. The read order must match the
    /// write order exactly, or the values would be read into the wrong fields.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isReading)
        {
            isOnFire = (bool) stream.ReceiveNext();
            isHealed = (bool) stream.ReceiveNext();
            int viewId = (int) stream.ReceiveNext();
            // -1 stands for no target; any other id is looked up in PlayersList and gives null if
            // that car is gone.
            WeaponController.targetCar = viewId != -1 ? GetByViewId(viewId) : null;

            // Records when data last arrived; UpdateHealthBar uses it to show a disconnect
            // overlay.
            _lastSerializeTime = Time.time;
        }
        else
        {
            stream.SendNext(isOnFire);
            stream.SendNext(isHealed);
            stream.SendNext(WeaponController.targetCar == null ? -1 : WeaponController.targetCar.photonView.viewID);
        }
    }

    public CarType CarType => _carType;


    /// <summary>
    /// Looks up the weapon, weapon upgrade, car upgrade and car definitions for the given state and
    /// pushes their values into the weapon, damageable and vehicle controller. It also fixes the
    /// damage multiplier that later spawns reset to.
    /// </summary>
    public void ApplyCarState(LordaraLib.SharedLogic.Modules.CarState carState)
    {
        _definitions = ContainerHolder.Container.Resolve<LordaraLib.SharedLogic.Definitions>();
        _weaponsModule = ContainerHolder.Container.Resolve<LordaraLib.SharedLogic.Modules.WeaponsModule>();
        _carsModule = ContainerHolder.Container.Resolve<CarsModule>();

        var weaponDef = _definitions.WeaponDefDict[carState.MainWeaponId];

        WeaponController.WeaponDef = weaponDef;

        WeaponController.OwnerCar = this;

        // An empty upgrade id falls back to the weapon's first upgrade from the weapons module.
        var weaponUpgradeDef = !string.IsNullOrEmpty(carState.MainWeaponUpgradeId) ? 
            _definitions.WeaponUpgradeDefDict[carState.MainWeaponUpgradeId] : _weaponsModule.GetFirstUpgrade(carState.MainWeaponId);

        // A mismatched upgrade is only logged; the code goes on and uses it anyway.
        if (weaponUpgradeDef.ItemId != weaponDef.Id)
        {
            Debug.LogError("WeaponUpgradeDef and WeaponDef arent't compatible! " + weaponUpgradeDef.ItemId + " " + weaponDef.Id);
        }

        WeaponController.WeaponUpgradeDef = weaponUpgradeDef;

        // The weapon starts with a full magazine from the upgrade's ammo value.
        WeaponController.ammo = weaponUpgradeDef.Ammo;

        WeaponController.TurretController.weapon = weaponUpgradeDef;

        if (!_definitions.CarUpgradeDefDict.ContainsKey(carState.UpgradeId))
        {
            Debug.LogError(name + " upgrade def not found " + carState.UpgradeId);
        }
        _upgradeDef = _definitions.CarUpgradeDefDict[carState.UpgradeId];

        var carDef = _definitions.CarDefDict[carState.CarId];

        // A bot in a new player's match (IsNoob) has its multiplier scaled by 1.5: a bot on the
        // local player's team with 1.0 gets 1.5, and an enemy bot gets 1.0 / 1.5, about 0.667.
        WeaponController.DamageKoeff = _upgradeDef.DamageKoeff;
        if (_isBot && _experienceModule.IsNoob)
        {
            if (Team == PlayerTeam)
            {
                WeaponController.DamageKoeff *= 1.5f;
            }
            else
            {
                WeaponController.DamageKoeff /= 1.5f;
            }
        }
        // Saved after scaling so SetupAbilities can restore exactly this value on each respawn.
        _baseDamageKoeff = WeaponController.DamageKoeff;

        damageable.ApplyUpgrade(_upgradeDef);
        _vehicleController.ApplyCarState(carDef, _upgradeDef);
        // CarId must match a CarType enum name; CarType.GetType() here is called on the property
        // value and returns the enum type.
        _carType = (CarType) System.Enum.Parse(CarType.GetType(), carState.CarId);

        // Only the main player's car feeds its top speed to the camera speed effects; every other
        // car turns off wheel hit correction.
        if (IsMainPlayer)
        {
            CameraSpeedEffects.maxSpeedForward = _upgradeDef.MaxSpeedForward;
        }
        else
        {
            _vehicleController.disableWheelHitCorrection = true;
        }

        // The aura is optional and starts switched off.
        aura = GetComponentInChildren<AuraEffect>();
        if (aura != null)
        {
            aura.SetAuraEnabled(false);
        }

        if (SceneManager.GetActiveScene().name == "Main")
        {
            return;
        }
    }

    /// <summary>
    /// Sets up this car's skill from its upgrade's SkillId. Only the owning client runs skills; the
    /// other clients see the results through effects and synced state.
    /// </summary>
    private void SetupAbilities()
    {
        if (!PhotonView.isMine)
            return;

        // Resets to the car's own value (its upgrade's, scaled for a new player's bots) before a
        // skill coroutine starts. This runs on every spawn, so a boost left from a previous life
        // does not carry over.
        WeaponController.DamageKoeff = _baseDamageKoeff;

        // Stops the previous charge coroutine so a respawn does not leave two of them changing the
        // same values.
        if (_carAbilityCoroutine != null)
        {
            StopCoroutine(_carAbilityCoroutine);
        }

        // The skill type picks what runs: damage charge, ram charge or armor regeneration. Any
        // other skill type starts nothing here.
        var skillDef = _definitions.SkillDefDict[_upgradeDef.SkillId];
        
        CarSkillType = skillDef.SkillType;
        switch (CarSkillType)
        {
            case SkillType.BonusDamageOnCooldown:
                if (_carAbilityCoroutine != null)
                {
                    StopCoroutine(_carAbilityCoroutine);
                }

                _carAbilityCoroutine = StartCoroutine(ChargeForDamageBoost());
                break;
            
            case SkillType.ExtraRamDamage:
                if (_carAbilityCoroutine != null)
                {
                    StopCoroutine(_carAbilityCoroutine);
                }

                _carAbilityCoroutine = StartCoroutine(ChargeForRamBoost());
                break;
            
            // Armor skill: the car respawns with no barrier, and the regeneration countdown starts
            // again from zero.
            case SkillType.AddArmor:
                damageable.barierPoints = 0;
                AddBarrierPointsEffect = AddEffect(EffectType.AddBarrierPoints, true);
                ResetBarrierBoost();
                break;
        }

        _isAbilityInitialized = true;
    }

    /// <summary>
    /// Returns the first effect of the given type, or null when there is none.
    /// </summary>
    public Effect GetEffect(EffectType effectType)
    {
        for (int i = 0; i < currentEffects.Count; i++)
        {
            if (currentEffects[i].type == effectType)
                return currentEffects[i];
        }

        return null;
    }

    /// <summary>
    /// Main effects are the ones the skills attach; the HUD receives the isMain flag through the
    /// effect.
    /// </summary>
    public Effect AddEffect(EffectType effectType, bool isMainEffect = false)
    {
        Effect effect = new Effect(effectType);
        effect.isMain = isMainEffect;

        return AddEffect(effect);
    }

    /// <summary>
    /// Adds the effect and raises the synced flags for fire and repair. The fire sound plays on
    /// every client that adds the effect, and only the main player's HUD gets the effect.
    /// </summary>
    public Effect AddEffect(Effect effect)
    {
        currentEffects.Add(effect);
        switch (effect.type)
        {
            case EffectType.Fire:
                MasterAudio.PlaySound3DAtVector3("Fire", transform.position);
                isOnFire = true;
                break;
            case EffectType.Repair:
                isHealed = true;
                break;
        }

        if (IsMainPlayer)
        {
            _hud.AddEffect(effect);
        }

        return effect;
    }

    /// <summary>
    /// Removes one effect instance. Several effects of the same type can exist at once, such as one
    /// Repair per healer, so the flag is cleared only when the last one of that type is gone.
    /// </summary>
    public void RemoveEffect(Effect effect)
    {
        currentEffects.Remove(effect);
        switch (effect.type)
        {
            case EffectType.Fire:
                if (currentEffects.All((e) => e.type != effect.type))
                {
                    isOnFire = false;
                }

                break;
            case EffectType.Repair:
                if (currentEffects.All((e) => e.type != effect.type))
                {
                    isHealed = false;
                }

                break;
        }

        if (IsMainPlayer)
        {
            _hud.RemoveEffect(effect);
        }
    }

    /// <summary>
    /// Feeds the damage-boost charge from hits this car dealt. A hit worth 20% of the target's max
    /// health with ChargeTarget 2 adds 0.2 / 2 = 0.1, so ten such hits fill the charge. Charging
    /// stops while the boost is active.
    /// </summary>
    public void OnDamageDealt(float damageAmount, float maxHealth)
    {
        if (chargedExtraDmgEffect != null && chargedExtraDmgEffect.isUsed == false)
        {
            // Clamp01 limits one hit to at most a whole target's health, so overkill counts as 1.
            var charge = Mathf.Clamp01(damageAmount / maxHealth) / damageBoostChargeTarget;
            damageBoostCharge += charge;
            chargedExtraDmgEffect.progress = damageBoostCharge;
        }
    }

    /// <summary>
    /// Runs the charged damage skill: it waits for the charge to reach 1, adds skillDef.Boost to
    /// the damage multiplier for skillDef.Time seconds, then takes it away and starts charging
    /// again.
    /// </summary>
    private IEnumerator ChargeForDamageBoost()
    {
        float time = 0;
        SkillDef skillDef = _definitions.SkillDefDict[_upgradeDef.SkillId];

        damageBoostChargeTarget = skillDef.ChargeTarget;

        // On respawn the old effect is removed before a new one is added, so the HUD does not show
        // two.
        if (chargedExtraDmgEffect != null)
        {
            RemoveEffect(chargedExtraDmgEffect);
        }
        
        chargedExtraDmgEffect = AddEffect(EffectType.ChargedExtraDamage, true);
        chargedExtraDmgEffect.progress = damageBoostCharge;

        // Sets the multiplier to 1 here, replacing the value SetupAbilities just restored; the
        // boost is then added to and taken from this value.
        WeaponController.DamageKoeff = 1.0f;

        while (true)
        {
            // isUsed marks the active phase, so the boost is added only once per charge.
            if (damageBoostCharge >= 1 && chargedExtraDmgEffect.isUsed == false)
            {
                chargedExtraDmgEffect.isUsed = true;
                WeaponController.DamageKoeff += skillDef.Boost;
                time = skillDef.Time;
            }

            if (chargedExtraDmgEffect.isUsed == true)
            {
                // When the time is up, the same Boost is subtracted, which returns the multiplier
                // to its value before the boost as long as nothing else changed it meanwhile.
                if (time <= 0)
                {
                    chargedExtraDmgEffect.isUsed = false;
                    WeaponController.DamageKoeff -= skillDef.Boost;
                    damageBoostCharge = 0;
                    if (IsMainPlayer)
                    {
                        _hud.targetArea.ResetFrameColor();
                    }
                }
                else
                {
                    time -= Time.deltaTime;

                    // While active, progress runs from 1 down to 0 to show the time left; the
                    // frame tint goes on the main player's target area.
                    chargedExtraDmgEffect.progress = time / skillDef.Time;

                    if (IsMainPlayer)
                    {
                        var color = Color.red;
                        color.a = 0.75f;
                        
                        _hud.targetArea.SetFrameColor(color);            
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Charges the ram skill while the car drives fast with throttle held, then sets RamDamageBoost
    /// until OnRam uses it.
    /// </summary>
    private IEnumerator ChargeForRamBoost()
    {
        if (chargedExtraRamDmgEffect != null)
        {
            RemoveEffect(chargedExtraRamDmgEffect);
        }

        chargedExtraRamDmgEffect = AddEffect(EffectType.ChargedExtraRamDamage, true);

        SkillDef skillDef = _definitions.SkillDefDict[_upgradeDef.SkillId];

        while (true)
        {
            // Charge per second is Clamp01(speed / MaxSpeedForward - 0.15) * throttle /
            // ChargeTarget. At 65% of top speed, full throttle and ChargeTarget 2, that is 0.5 * 1
            // / 2 = 0.25, so it fills in about 4 seconds. Speed below 15% of top speed adds
            // nothing, and reverse throttle (a negative value) drains the charge.
            var factor = Mathf.Clamp01((_vehicleController.speed) / 
                _vehicleController.MaxSpeedForward - 0.15f) * _vehicleController.throttleInput / 
                         skillDef.ChargeTarget * Time.unscaledDeltaTime;

            // Progress stops growing once it reaches 1 but can go past 1 by one frame's share.
            if (chargedExtraRamDmgEffect.progress < 1)
            {
                chargedExtraRamDmgEffect.progress += factor;
            }

            if (chargedExtraRamDmgEffect.progress >= 1 && chargedExtraRamDmgEffect.isUsed == false)
            {
                RamDamageBoost = skillDef.Boost;
                chargedExtraRamDmgEffect.isUsed = true;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Spends a full ram charge when a ram happens: the boost is cleared and the charge starts
    /// again from zero. An incomplete charge is kept.
    /// </summary>
    public void OnRam()
    {
        if (chargedExtraRamDmgEffect == null || chargedExtraRamDmgEffect.progress < 1)
            return;

        chargedExtraRamDmgEffect.isUsed = false;
        chargedExtraRamDmgEffect.progress = 0.0f;

        RamDamageBoost = 0;
    }

    /// <summary>
    /// Restarts the armor countdown from zero. OnDamage calls this on every hit to the main player,
    /// so the barrier tops up only after skillDef.Time seconds without damage.
    /// </summary>
    private void ResetBarrierBoost()
    {
        if (_barrierCoroutine != null)
        {
            StopCoroutine(_barrierCoroutine);
        }

        _barrierCoroutine = StartCoroutine(CenturionAddBarrierPoints());
    }

    /// <summary>
    /// Counts skillDef.Time seconds of being alive and then raises the barrier to maxHitpoints *
    /// Boost. The HUD effect appears only in the second half, and its progress is rescaled to go
    /// from 0 to 1.
    /// </summary>
    private IEnumerator CenturionAddBarrierPoints()
    {
        AddBarrierPointsEffect.isCooldown = true;
        AddBarrierPointsEffect.isUsed = false;
        AddBarrierPointsEffect.isDone = false;
        AddBarrierPointsEffect.progress = 0;

        SkillDef skillDef = _definitions.SkillDefDict[_upgradeDef.SkillId];

        float time = 0;

        // On restart, the effect from the previous run is taken off the HUD until the countdown is
        // again past half.
        if (currentEffects.Contains(AddBarrierPointsEffect))
        {
            RemoveEffect(AddBarrierPointsEffect);
        }

        while (time < skillDef.Time)
        {
            // The timer pauses while the car is dead but keeps its progress.
            if (damageable.isAlive)
            {
                time += Time.deltaTime;
            }

            var realProgress = Mathf.Clamp01(time / skillDef.Time);


            if (realProgress > 0.5f)
            {
                if (!currentEffects.Contains(AddBarrierPointsEffect))
                {
                    AddEffect(AddBarrierPointsEffect);
                }

                // realProgress 0.75 gives 0.75 * 2 - 1 = 0.5, and realProgress 1 gives 1.
                AddBarrierPointsEffect.progress = realProgress * 2 - 1;
            }

            yield return null;
        }

        // Tops the barrier up to the target instead of adding the full amount: with maxHitpoints
        // 1000, Boost 0.3 and 120 barrier points, it adds 180. Nothing is added when the barrier
        // is already at or above 300.
        float maxBarrierBoost = damageable.maxHitpoints * skillDef.Boost;
        if (damageable.barierPoints < maxBarrierBoost)
        {
            damageable.RemoteAddBarrier(photonView.viewID, maxBarrierBoost - damageable.barierPoints);
        }

        AddBarrierPointsEffect.isUsed = true;
        AddBarrierPointsEffect.isDone = true;
        // The finished effect stays on screen for half a second before it is removed.
        yield return new WaitForSeconds(0.5f);
        RemoveEffect(AddBarrierPointsEffect);
    }

    /// <summary>
    /// Shows the shield for one second of unscaled time while scrolling the shader's z parameter
    /// from 1 down by 2 per second, so it ends near -1.
    /// </summary>
    private IEnumerator AnimateShield()
    {
        float animation = 0.0f;
        shieldEffect.enabled = true;
        var v = shieldEffect.material.GetVector("_ScrollParams");
        v.z = 1;
        while (animation < 1.0f)
        {
            v.z -= 2 * Time.unscaledDeltaTime;
            shieldEffect.material.SetVector("_ScrollParams", v);
            animation += Time.unscaledDeltaTime;
            yield return null;
        }

        shieldEffect.enabled = false;
        // Cleared so OnShield knows no animation is running.
        shieldAnimation = null;
    }

    /// <summary>
    /// Pulls each pickup that is within MagnetRadius and less than 4 units above or below the car
    /// toward the car at MagnetMoveSpeed. It pauses while the car is dead and tells the magnet aura
    /// whether anything is being pulled.
    /// </summary>
    private IEnumerator GrabBarrelFromDistance()
    {
        while (true)
        {
            if (damageable.isAlive == false)
            {
                yield return null;
                continue;
            }

            bool attachMagnetEffect = false;

            foreach (var pickableObject in PickupItem.AllPickupItems)
            {
                if (Vector3.Distance(transform.position, pickableObject.transform.position) <
                    _abilitiesSettings.MagnetRadius)
                {
                    var pos = transform.position;
                    if (Mathf.Abs(pos.y - pickableObject.transform.position.y) < 4.0f)
                    {
                        pickableObject.transform.position = Vector3.MoveTowards(pickableObject.transform.position,
                            transform.position, _abilitiesSettings.MagnetMoveSpeed * Time.deltaTime);
                        attachMagnetEffect = true;
                    }
                }
            }

            (aura as MagnetAuraEffect).SetPickableIsNear(attachMagnetEffect);

            yield return null;
        }
    }

    /// <summary>
    /// Applies a pickup's result according to the game mode. In GrabPoints each pickup only raises
    /// the score; in TeamDeathmatch and Survival the pickup type decides the bonus; other modes
    /// only play the sound.
    /// </summary>
    public void OnPickUp(PickableType type)
    {
        MasterAudio.PlaySound3DAtVector3("PickUp", transform.position);

        if (GameModePicker.GameMode == GameMode.GrabPoints)
        {
            CurrScore++;
        }
        else if (GameModePicker.GameMode == GameMode.TeamDeathmatch ||
                 GameModePicker.GameMode == GameMode.Survival)
        {
            if (IsMainPlayer)
            {
                _battleResultsCollector.OnPickUp(type);
            }

            if (type == TestPlugins.DesertWars.Protobuff.PickableType.ExtraDamage)
            {
                // A second damage pickup while the bonus runs only refills its timer, so the
                // multiplier is never added twice.
                if (extraDmgEffect == null)
                {
                    StartCoroutine(PickUpExtraDamage());
                }
                else
                {
                    extraDamageTime = _abilitiesSettings.ExtraDamageTime;
                }
            }
            else if (type == TestPlugins.DesertWars.Protobuff.PickableType.BarrierHeal)
            {
                // Barrier and health pickups each give maxHitpoints * PickableHeal, rounded: with
                // 1000 max hit points and 0.25, that is 250.
                damageable.RemoteAddBarrier(ViewId,
                    Mathf.RoundToInt(damageable.maxHitpoints * DesertWars.TeamDeathmatchGameMode.PickableHeal));
            }
            else if (type == TestPlugins.DesertWars.Protobuff.PickableType.PickableHealth)
            {
                damageable.RemoteHeal(ViewId, ViewId,
                    Mathf.RoundToInt(damageable.maxHitpoints * DesertWars.TeamDeathmatchGameMode.PickableHeal));
            }
        }
    }

    /// <summary>
    /// Adds ExtraDamageFactor to the damage multiplier for ExtraDamageTime seconds and then
    /// subtracts the same amount. extraDmgEffect is non-null exactly while the bonus runs, which
    /// OnPickUp relies on.
    /// </summary>
    private IEnumerator PickUpExtraDamage()
    {
        extraDmgEffect = new Effect(EffectType.PickUpExtraDamage);
        WeaponController.DamageKoeff += _abilitiesSettings.ExtraDamageFactor;
        AddEffect(extraDmgEffect);

        var totalTime = _abilitiesSettings.ExtraDamageTime;
        extraDamageTime = totalTime;
        while (extraDamageTime > 0)
        {
            extraDamageTime -= Time.deltaTime;
            // Progress rises from 0 toward 1 as the bonus runs out; refilling the timer drops it
            // back to 0.
            extraDmgEffect.progress = 1 - (extraDamageTime / totalTime);
            yield return null;
        }

        RemoveEffect(extraDmgEffect);
        WeaponController.DamageKoeff -= _abilitiesSettings.ExtraDamageFactor;
        extraDmgEffect = null;
    }

    /// <summary>
    /// Slows this car by damageNormalized for PoliceSlowdownTime seconds.
    /// </summary>
    public void ApplyPoliceSlowdown(float damageNormalized)
    {
        // A new slowdown replaces a running one, and its effect.
        if (_slowdownCoroutine != null)
        {
            StopCoroutine(_slowdownCoroutine);
            // Old slowdown effects are removed from the list directly here, so the new coroutine
            // adds a single fresh one.
            currentEffects.RemoveAll(e => e.type == EffectType.Slowdown);
        }

        _slowdownCoroutine = StartCoroutine(SlowDown(damageNormalized));
    }

    private IEnumerator SlowDown(float damageNormalized)
    {
        var effect = AddEffect(EffectType.Slowdown);
        // The slowdown factor is written once and set back to 0 when the time runs out.
        _vehicleController.VehicleSpeed.PoliceSlowdownKoeff = damageNormalized;

        var time = _abilitiesSettings.PoliceSlowdownTime;
        while (time > 0)
        {
            time -= Time.deltaTime;
            effect.progress = 1 - (time / _abilitiesSettings.PoliceSlowdownTime);
            yield return null;
        }

        _vehicleController.VehicleSpeed.PoliceSlowdownKoeff = 0;
        RemoveEffect(effect);
    }

    /// <summary>
    /// Starts invincibility only when it is ready; calls made during the effect or its cooldown do
    /// nothing.
    /// </summary>
    public void TryApplyInvinsibility()
    {
        if (_isInvulReady)
        {
            _isInvulReady = false;
            StartCoroutine(Invincibility());
        }
    }

    /// <summary>
    /// Keeps IsInvincible set for SwordfishInvulTime, then waits SwordfishInvulCooldownTime before
    /// it can be used again, so one use blocks the next for the sum of both times.
    /// </summary>
    private IEnumerator Invincibility()
    {
        var effect = AddEffect(EffectType.Invincibility);
        IsInvincible = true;

        var invincibilityTime = _abilitiesSettings.SwordfishInvulTime;
        while (invincibilityTime > 0)
        {
            invincibilityTime -= Time.deltaTime;
            effect.progress = 1 - (invincibilityTime / _abilitiesSettings.SwordfishInvulTime);
            yield return null;
        }

        IsInvincible = false;
        RemoveEffect(effect);

        yield return new WaitForSeconds(_abilitiesSettings.SwordfishInvulCooldownTime);

        _isInvulReady = true;
    }

    public bool IsInvisible => _isInvisible;

    /// <summary>
    /// Makes the car invisible after it has spent InvisibilityCooldown seconds alive, not shooting
    /// and with a score of 0; any frame that breaks these conditions makes it visible again and
    /// resets the charge. Allies see a special effect, while enemies have the car's renderers,
    /// flares, health bar, offscreen indicator and planar shadow hidden.
    /// </summary>
    private IEnumerator CheckForVisibility()
    {
        _isInvisible = false;

        var visibilityEffect = new Effect(EffectType.Invisible) {isCooldown = true};

        // Waits 1.5 seconds before the first check, so the child effect and the widgets set up in
        // Start exist.
        yield return new WaitForSeconds(1.5f);

        var invisibilityEffect = GetComponentInChildren<CarInvisibilityEffect>();

        var charge = 0f;

        while (true)
        {
            var canBeInvisible = !WeaponController.IsShooting &&
                                 _scoreboardStateHolder.GetScore(UnitId) == 0 &&
                                 damageable.isAlive;

            // Adds the frame time while the conditions hold; otherwise subtracts the whole charge,
            // which sets it to 0.
            charge += canBeInvisible ? Time.deltaTime : -charge;
            // The cap makes the exact equality test below reachable: charge is set to exactly
            // InvisibilityCooldown once it goes past it.
            if (charge > _abilitiesSettings.InvisibilityCooldown)
            {
                charge = _abilitiesSettings.InvisibilityCooldown;
            }

            // Only the owner shows the HUD effect, once charge passes half the cooldown.
            if (photonView.isMine && canBeInvisible && !currentEffects.Contains(visibilityEffect) &&
                charge > _abilitiesSettings.InvisibilityCooldown / 2)
            {
                AddEffect(visibilityEffect);
            }

            // Maps charge from the second half of the cooldown onto 0 to 1: with a 4 second
            // cooldown, 3 seconds of charge gives 2 * (0.75 - 0.5) = 0.5.
            visibilityEffect.progress = Mathf.Clamp01(2 * (charge / _abilitiesSettings.InvisibilityCooldown - 0.5f));

            if (canBeInvisible && !IsInvisible && charge == _abilitiesSettings.InvisibilityCooldown)
            {
                MasterAudio.PlaySound3DAtVector3("Invisible", transform.position);

                // Allied cars only switch on the effect; if the car has no such component, the
                // whole check ends for good.
                if (Team == PlayerTeam)
                {
                    if (!invisibilityEffect)
                    {
                        yield break;
                    }

                    invisibilityEffect.SetActive(true);
                }
                else
                {
                    // Only renderers that are on now are hidden and remembered, so the reveal
                    // turns back on exactly these.
                    var renderers = gameObject.GetComponentsInChildren<Renderer>();

                    foreach (var renderer in renderers)
                    {
                        if (renderer.enabled == false)
                            continue;

                        _disabledRenderers.Add(renderer);
                        renderer.enabled = false;
                    }

                    _carFlares.gameObject.SetActive(false);

                    _healthbar.ContentCanvasGroup.alpha = 0;
                    _offscreenIndicator.gameObject.SetActive(false);

                    var psc = GetComponentInChildren<PlanarShadowCaster>(true);
                    // The shadow caster's state is saved so the reveal restores it rather than
                    // forcing it on.
                    wasShadowCasterEnabled = psc.enabled;
                    psc.enabled = false;
                }

                _isInvisible = true;
            }
            else if (canBeInvisible == false && IsInvisible)
            {
                // The HUD effect is removed only on the owner, matching where it was added.
                if (Team == PlayerTeam)
                {
                    if (photonView.isMine)
                    {
                        RemoveEffect(visibilityEffect);
                    }

                    invisibilityEffect.SetActive(false);
                }
                else
                {
                    foreach (var renderer in _disabledRenderers)
                    {
                        renderer.enabled = true;
                    }

                    _disabledRenderers.Clear();
                    _carFlares.gameObject.SetActive(true);

                    _healthbar.ContentCanvasGroup.alpha = 1;
                    _offscreenIndicator.gameObject.SetActive(true);

                    var psc = GetComponentInChildren<PlanarShadowCaster>(true);
                    psc.enabled = wasShadowCasterEnabled;
                }

                _isInvisible = false;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Each frame, checks whether a living enemy Golf car is within BoomBoxRadius. If so, it forces
    /// the brake while the car is over its top forward speed and marks the vehicle speed as
    /// affected; the effect is added and removed only when that state changes.
    /// </summary>
    private IEnumerator CheckForBoomboxNear()
    {
        var boomBoxEffect = new Effect(EffectType.Slow);

        while (true)
        {
            _isNearBoomBoxSound = false;

            foreach (var car in PlayersList)
            {
                if (car != null && car.Team != Team && car.CarType == CarType.Golf && car.damageable.isAlive)
                {
                    if (Vector3.Distance(transform.position, car.transform.position) < _abilitiesSettings.BoomBoxRadius)
                    {
                        _isNearBoomBoxSound = true;
                        // Braking starts only above MaxSpeedForward; below it the Golf's presence
                        // only sets the speed flag.
                        if (_vehicleController.speed > _vehicleController.MaxSpeedForward)
                        {
                            _vehicleController.brakeInput = 1.0f;
                        }

                        break;
                    }
                }
            }

            if (_isNearBoomBoxSound && currentEffects.Contains(boomBoxEffect) == false)
            {
                _vehicleController.VehicleSpeed.BommBoxApplied = true;
                AddEffect(boomBoxEffect);
            }
            else if (_isNearBoomBoxSound == false && currentEffects.Contains(boomBoxEffect))
            {
                _vehicleController.VehicleSpeed.BommBoxApplied = false;
                RemoveEffect(boomBoxEffect);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Current barrier plus max hit points, used as the health bar's scale; it changes as the
    /// barrier changes.
    /// </summary>
    public int MaxHealth => (int) (damageable.barierPoints + damageable.maxHitpoints);

    /// <summary>
    /// Works out the health and barrier fractions for the bar and pushes them to a remote car's
    /// widget. When hit points plus barrier pass max hit points, the bar is rescaled to the total.
    /// </summary>
    private void UpdateHealthBar()
    {
        // Example: 800 hit points and 400 barrier with max 1000 gives a total of 1200 > 1000, so
        // Barrier = 1 and Health = 800 / 1200 ≈ 0.67. With 500 and 200 the total is 700, so
        // Barrier = 0.7 and Health comes from damageable.Health.
        var curHitpoints = damageable.hitpoints + damageable.barierPoints;
        if (curHitpoints > damageable.maxHitpoints)
        {
            Barrier = 1;
            Health = damageable.hitpoints / curHitpoints;
        }
        else
        {
            Barrier = curHitpoints / damageable.maxHitpoints;
            Health = damageable.Health;
        }
        // With no barrier at all the barrier fraction is forced to 0, though the branches above
        // put the total there.
        if (Mathf.Approximately(damageable.barierPoints, 0))
        {
            Barrier = 0;
        }

        // The main player's own car has no world health bar, and remote cars get theirs in Start.
        if (!IsMainPlayer && _healthbar != null)
        {
            if (!Mathf.Approximately(_lastRelativeHealthValue, Health))
            {
                _healthbar.Health = Health;
                _lastRelativeHealthValue = Health;
            }

            if (!Mathf.Approximately(_lastBarrierValue, Barrier))
            {
                _healthbar.Barrier = Barrier;
                _lastBarrierValue = Barrier;
            }

            if (_lastMaxHealth != MaxHealth)
            {
                _lastMaxHealth = MaxHealth;
                _healthbar.SetMaxHealth(_lastMaxHealth);
            }

            if (!IsBot)
            {
                // Remote humans show the disconnect overlay when no network update has arrived for
                // over one second; bots never show it.
                _healthbar.DisconnectCanvasGroup.alpha = (Time.time - _lastSerializeTime > 1.0f) ? 1 : 0;
            }
        }
    }

    /// <summary>
    /// Damage handler from damageable. The main player counts the damage taken and restarts the
    /// armor countdown; any other car, when the local player dealt the hit, shows the hit number
    /// and feeds the local player's damage charge.
    /// </summary>
    private void OnDamage(int damagerViewId, float damageAmount, bool isRam)
    {
        if (IsMainPlayer)
        {
            _battleResultsCollector.OnDamageReceived(damageAmount);

            if (CarSkillType == SkillType.AddArmor)
            {
                ResetBarrierBoost();
            }
        }
        else
        {
            if (Player != null && Player.ViewId == damagerViewId)
            {
                if (_healthbar)
                {
                    // No hit number is shown while the bar is hidden, for example while the car is
                    // invisible or dead.
                    if (_healthbar.ContentCanvasGroup.alpha > 0)
                    _healthbar.ShowHit(Mathf.RoundToInt(damageAmount));
                }
                Player.OnDamageDealt(damageAmount, damageable.maxHitpoints);
            }
        }
    }

    /// <summary>
    /// One Repair effect per healer view id, so several healers show as separate effects and each
    /// one times out on its own.
    /// </summary>
    private readonly Dictionary<int, Effect> healEffects = new Dictionary<int, Effect>();

    /// <summary>
    /// Keys collected during the dictionary loop in Update and removed afterwards, because a
    /// Dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private readonly List<int> toRemove = new List<int>();

    /// <summary>
    /// Each heal sets that healer's effect progress to -1.5. Update adds the frame time and removes
    /// the effect at 0, so the effect lasts 1.5 seconds after the last heal from that healer.
    /// </summary>
    void OnHeal(int healerViewId, float healAmount)
    {
        if (!healEffects.ContainsKey(healerViewId))
        {
            healEffects[healerViewId] = AddEffect(EffectType.Repair);
            healEffects[healerViewId].progress = -1.5f;
        }
        else
        {
            healEffects[healerViewId].progress = -1.5f;
        }
    }

    /// <summary>
    /// A new shield hit restarts the animation from the beginning instead of running two at once.
    /// </summary>
    void OnShield(float amount)
    {
        if (shieldAnimation != null)
            StopCoroutine(shieldAnimation);
        shieldAnimation = StartCoroutine(AnimateShield());
    }

    /// <summary>
    /// Registers the car for the match and sets it up by role: the main player gets the camera,
    /// input and target selector; bots get a BotBrain; remote humans become puppets. Every car
    /// other than the main player gets a health bar, and enemies also get a target marker and an
    /// offscreen indicator.
    /// </summary>
    void Start()
    {
        // Injects again; the fields were first filled in Awake.
        ContainerHolder.Container.BuildUp(this);

        // Subscribed before the Main scene check, so the subscription exists even in that scene,
        // where OnDestroy removes it.
        _scoreboardStateHolder.OnUpdateState += ScoreboardStateHolderOnOnUpdateState;

        // In the scene named Main the car is only displayed: the component and its audio are
        // turned off and it is never added to PlayersList.
        if (SceneManager.GetActiveScene().name == "Main")
        {
            enabled = false;
            _vehicleAudio.SetActive(false);
            _vehicleAudioScript.enabled = false;
            return;
        }

        PlayersList.Add(this);
        damageable.OnDamage += OnDamage;
        damageable.OnHeal += OnHeal;
        damageable.OnShield += OnShield;
        damageable.OnDeath += OnDeath;
        _carFlares = GetComponentInChildren<CarFlaresScript>();

        // Player and PlayerTeam are set before PlayerCarLoaded is raised, so handlers can read
        // them.
        if (IsMainPlayer)
        {
            Player = this;
            PlayerTeam = Team;
            if (PlayerCarLoaded != null)
            {
                PlayerCarLoaded();
            }

            var cameraController = GameObject.FindGameObjectWithTag("CameraController");

            camController = cameraController.GetComponent<VehicleCameraController>();
            camController.target = transform;
            camController.mode = VehicleCameraController.Mode.SmoothFollow;

            // Camera shake scales with the hit: 25 * damage / max hit points clamped to 2..6 and
            // truncated. A hit of 100 on 1000 gives 2.5, so 2; a hit of 200 gives 5.
            damageable.OnDamage += (damagerViewId, damageAmount, isRam) =>
            {
                var shakeAmount = (int) Mathf.Clamp(25.0f * damageAmount / damageable.maxHitpoints, 2, 6);
                CameraShakeRandom.instance.Shake(shakeAmount);
            };


            if (PlayerControlledByAI)
            {
                SetBot(true);
            }
            else
            {
                gameObject.AddComponent<VehicleStandardInput>();
            }

            var targetSelector = WeaponController.TurretController.gameObject.AddComponent<TargetSelector>();
            targetSelector.Owner = this;
            WeaponController.TurretController.TargetSelector = targetSelector;
        }
        else
        {
            // Remote and bot cars go back to their spawn point whenever damageable raises
            // OnDestroyObject.
            damageable.OnDestroyObject += SetupSpawn;
            if (IsBot)
            {
                SetBot(true);
                var targetSelector = WeaponController.TurretController.gameObject.AddComponent<TargetSelector>();
                targetSelector.Owner = this;
                WeaponController.TurretController.TargetSelector = targetSelector;
            }
            else
            {
                // Remote human cars are puppets that follow network state instead of simulating
                // physics locally.
                SetPuppet(true);
            }

            // The health bar is created in the HUD's container and linked back to this car.
            _healthbarSpawner.ForceSpawn(_hud.healthbars);
            _healthbar = _healthbarSpawner.Widget.GetComponent<HealthBar>();
            _healthbar.owner = this;

            // Cars on the local player's team are marked as allies; only enemies get a target
            // marker and an offscreen indicator, so _offscreenIndicator stays null for allies.
            if (Team == PhotonNetwork.player.GetTeam())
            {
                _healthbar.IsAlly = true;
            }
            else
            {
                _targetMarkerSpawner.ForceSpawn();
                _targetOffscreenIndicatorSpawner.ForceSpawn();
                _offscreenIndicator = _targetOffscreenIndicatorSpawner.Widget.GetComponent<OffscreenIndicator>();
                _healthbar.IsAlly = false;
            }
        }


        // A car that joins while the game mode is still preparing is hidden and held until the
        // match starts.
        if (GameModePicker.instance != null && GameModePicker.instance.GameModeObject != null &&
            GameModePicker.instance.GameModeObject.PreparingToStart)
        {
            ResetBeforeMatch();
        }
    }

    /// <summary>
    /// Switches the listed components, gravity and shadow off for a puppet and turns on the puppet
    /// wheels. When switching back, the car gets a target selector if it lacks one.
    /// </summary>
    private void SetPuppet(bool isPuppet)
    {
        foreach (var c in _disableOnPuppet)
        {
            c.enabled = !isPuppet;
        }

        _carGravityController.useGravity = !isPuppet;
        ShadowProjector.enabled = !isPuppet;
        _puppetWheels.enabled = isPuppet;

        if (isPuppet)
        {
            _puppetWheels.Init();
        }
        else if (TargetSelector == null)
        {
            TargetSelector = WeaponController.TurretController.gameObject.AddComponent<TargetSelector>();
            TargetSelector.Owner = this;
        }
    }

    /// <summary>
    /// Adds a BotBrain the first time and afterwards only enables or disables it. Called only with
    /// true in the shown code.
    /// </summary>
    private void SetBot(bool isBot)
    {
        if (isBot && _botBrain == null)
        {
            _botBrain = gameObject.AddComponent<BotBrain>();
        }

        _botBrain.enabled = isBot;
        WeaponController.IsBot = isBot;
        _isBot = isBot;
    }

    /// <summary>
    /// Sends ResetTimer to every client, so this car's respawn wait ends everywhere.
    /// </summary>
    public void ResetRespawnTimer()
    {
        PhotonView.RPC("ResetTimer", PhotonTargets.All);
    }

    [PunRPC]
    void ResetTimer()
    {
        // Inactive cars ignore the call, since their coroutine is not running.
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }

        _timeUntilRespawn = 0;
    }

    /// <summary>
    /// Waits out the death or pre-match timer, clears the car's state after at most 2.4 seconds,
    /// then respawns it. For the main player it also runs the spectator camera or, before a match,
    /// the overview camera. The ResetTimer RPC can end the wait early by zeroing _timeUntilRespawn.
    /// </summary>
    private IEnumerator ResetAfterDeath(float timer, bool beforeMatch = false)
    {
        if (GameModePicker.instance != null)
        {
            var gameModeObject = GameModePicker.instance.GameModeObject;
            // Modes with resets disabled leave a dead car dead; the pre-match hold always runs.
            if (!beforeMatch && gameModeObject.IsResetDisabled)
            {
                yield break;
            }
        }

        if (IsMainPlayer && beforeMatch)
        {
            if (GameModePicker.instance != null)
            {
                var gameMode = GameModePicker.instance.GameModeObject;

                camController.transform.position = gameMode.overviewCameraPosition.position;
                camController.transform.rotation = gameMode.overviewCameraPosition.rotation;
            }

            camController.target = null;
            camController.mode = VehicleCameraController.Mode.LookAt;

            camController.enabled = false;
            camController.GetComponentInChildren<Camera>().fieldOfView = 60;
            var cameraSpeedEffects = camController.GetComponentInChildren<CameraSpeedEffects>(true);
            cameraSpeedEffects.enabled = false;
        }

        // The first 2.4 seconds are the clearing phase. With the default 10 seconds, the remaining
        // 7.6 seconds are counted after clearing, for 10 in total. Before a match the timer is
        // 1000, so the car waits until ResetTimer ends it.
        _timeUntilRespawn = timer - 2.4f;

        var timeToClear = 2.4f;
        // timeToClear is counted down here, not _timeUntilRespawn; the loop also ends early if
        // ResetTimer zeroed it.
        while (timeToClear > 0 && _timeUntilRespawn > 0)
        {
            timeToClear -= Time.deltaTime;
            yield return null;
        }

        isOnFire = false;
        isHealed = false;

        // Each removal goes through RemoveEffect, so the HUD and the flags are updated for every
        // effect.
        while (currentEffects.Count > 0)
        {
            RemoveEffect(currentEffects[0]);
        }

        // Vehicle speed flags set by the Sedan and boombox abilities are also cleared, since their
        // coroutines may not have cleaned up.
        WeaponController.ResetAfterDeath();
        _vehicleController.VehicleSpeed.BmwSpeedBoostApplied = false;
        _vehicleController.VehicleSpeed.BommBoxApplied = false;

        if (IsMainPlayer)
        {
            while (_timeUntilRespawn > 0)
            {
                if (!beforeMatch)
                {
                    // The camera needs a new target when it has none, still follows the dead car
                    // itself, or follows a car that has since died.
                    bool needNewTarget = camController.target == null || camController.target == transform;
                    if (!needNewTarget)
                    {
                        var targetCar = camController.target.GetComponent<CarScript>();
                        needNewTarget = targetCar == null || targetCar.damageable.isAlive == false;
                    }

                    if (needNewTarget)
                    {
                        bool allAreDead = true;
                        // Follows the first living teammate in PlayersList; the dead main player
                        // fails the alive test and is skipped.
                        for (int i = 0; i < PlayersList.Count; i++)
                        {
                            var player = PlayersList[i];

                            if (player.damageable.isAlive && player.Team == PlayerTeam)
                            {
                                camController.mode = VehicleCameraController.Mode.SmoothFollow;
                                camController.target = player.transform;
                                allAreDead = false;
                                break;
                            }
                        }

                        // With no living teammate, the camera switches to free mouse orbit.
                        if (allAreDead)
                        {
                            camController.target = null;
                            camController.mode = VehicleCameraController.Mode.MouseOrbit;
                        }
                    }
                }

                _timeUntilRespawn -= Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            while (_timeUntilRespawn > 0)
            {
                _timeUntilRespawn -= Time.deltaTime;
                yield return null;
            }
        }

        // Respawn order: position and abilities first, then damageable reset and fade-in, then the
        // CarReset event.
        SetupSpawn();

        damageable.ResetAfterDeath();

        _bodyChanger.FadeIn();
        _carFlares.gameObject.SetActive(true);

        if (CarReset != null)
        {
            CarReset(this);
        }

        // The main player gets the follow camera and speed effects back; remote cars get their
        // health bar and offscreen indicator back.
        if (IsMainPlayer)
        {
            camController.enabled = true;

            camController.target = transform;
            camController.mode = VehicleCameraController.Mode.SmoothFollow;

            CarSmoke.gameObject.SetActive(true);
            camController.ResetCamera();
            var cameraSpeedEffects = camController.GetComponentInChildren<CameraSpeedEffects>(true);
            cameraSpeedEffects.enabled = true;
        }
        else
        {
            _healthbar.ContentCanvasGroup.alpha = 1;
            if (_offscreenIndicator != null)
            {
                _offscreenIndicator.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Handles a death on this client: updates the UI for the car's role, fades the body, and
    /// starts the respawn countdown while lives remain. It also reports a kill made by the local
    /// player while the damage pickup bonus was active.
    /// </summary>
    public void OnDeath(int killerId)
    {
        // Lives starts at int.MaxValue, so with the default value Lives > 0 holds after every
        // death.
        Lives--;

        if (CarDeath != null)
        {
            CarDeath(killerId, this);
        }

        if (IsMainPlayer)
        {
            if (aura != null)
            {
                aura.SetAuraEnabled(false);
            }

            // The respawn screen counts ResetAfterDeathTime seconds; its callback hides the screen
            // and tells the game mode the player respawned.
            RespawnScreen rs = _gui.Show<RespawnScreen>(GuiScreenType.Blocking);
            rs.Setup(_localizationData.Get("Respawning"), _localizationData.Get("Getready"), ResetAfterDeathTime,
                () =>
                {
                    _gui.Hide(rs.gameObject);
                    GameModePicker.instance.GameModeObject.OnPlayerRespawn();
                }, preJoin: true);
            rs.MoveRespawnStatusBar(true);
            CarSmoke.gameObject.SetActive(false);
        }
        else
        {
            _healthbar.MoveNumbersToPool();
            _healthbar.ContentCanvasGroup.alpha = 0;

            if (_offscreenIndicator != null)
            {
                _offscreenIndicator.gameObject.SetActive(false);
            }
        }

        // isOnFire is set without a Fire effect, so the burning effect shows on the wreck;
        // ResetAfterDeath clears it.
        isOnFire = true;
        _bodyChanger.FadeOut(2);
        _carFlares.gameObject.SetActive(false);
        // Any earlier countdown is stopped, so a repeated death does not respawn the car twice.
        if (_resetAfterDeath != null)
        {
            StopCoroutine(_resetAfterDeath);
        }

        if (Lives > 0)
        {
            _resetAfterDeath = StartCoroutine(ResetAfterDeath(ResetAfterDeathTime, false));
        }

        // The local player car may be gone already.
        if (Player != null && killerId == Player.photonView.viewID && Player.GetEffect(EffectType.PickUpExtraDamage) != null)
        {
            _battleResultsCollector.KillUnderPickupDamageBonus();
        }
    }

    /// <summary>
    /// Once per second while alive, heals every car on this team within HealerRegenRadius by
    /// HealerRegenPerSec; the healer's own car counts too, at distance 0.
    /// </summary>
    private IEnumerator RegenFriends()
    {
        var checkTime = new WaitForSeconds(1.0f);

        while (true)
        {
            yield return checkTime;

            if (damageable.isAlive)
            {
                foreach (var car in PlayersList)
                {
                    if (car.Team == Team)
                    {
                        if ((car.transform.position - transform.position).magnitude <=
                            _abilitiesSettings.HealerRegenRadius)
                        {
                            car.damageable.Heal(photonView.viewID, _abilitiesSettings.HealerRegenPerSec);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds FocusDamageFactor to the upgrade's damage multiplier whenever hit points are at or
    /// above the upgrade's full value, and shows the Focus effect only then.
    /// </summary>
    private IEnumerator IncreaseDamageOnFullHp()
    {
        var focusEffect = new Effect(EffectType.Focus);

        while (true)
        {
            var focus = damageable.hitpoints >= _upgradeDef.HitPoints;

            WeaponController.DamageKoeff = (focus == false)
                ? _upgradeDef.DamageKoeff
                : _abilitiesSettings.FocusDamageFactor + _upgradeDef.DamageKoeff;

            if (focus && !currentEffects.Contains(focusEffect))
            {
                AddEffect(focusEffect);
            }

            if (focus == false && currentEffects.Contains(focusEffect))
            {
                RemoveEffect(focusEffect);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Raises damage as health falls: the multiplier is (1 - hp fraction) * RageDamageFactor plus
    /// the upgrade's value. At 600 of 1000 hit points with factor 2, that is 0.4 * 2 = 0.8 added.
    /// The Rage effect shows whenever health is below full.
    /// </summary>
    private IEnumerator IncreaseDamageOnLowHp()
    {
        var rageEffect = new Effect(EffectType.Rage);

        while (true)
        {
            var hpPercent = damageable.hitpoints / _upgradeDef.HitPoints;
            var rage = hpPercent < 1;

            WeaponController.DamageKoeff = (1 - hpPercent) * _abilitiesSettings.RageDamageFactor +
                                              _upgradeDef.DamageKoeff;

            if (rage && !currentEffects.Contains(rageEffect))
            {
                AddEffect(rageEffect);
            }

            if (rage == false && currentEffects.Contains(rageEffect))
            {
                RemoveEffect(rageEffect);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Gives a one-time speed boost the first time the car is on the ground with throttle pressed
    /// after a spawn, for SedanTimeIncreaseSpeedOnStart seconds, with a speed overlay that follows
    /// the throttle.
    /// </summary>
    private IEnumerator IncreaseSpeedOnStart()
    {
        if (IncreaseSpeedEffect != null)
        {
            RemoveEffect(IncreaseSpeedEffect);
        }

        var opacityProperty = Shader.PropertyToID("_Opacity");

        // Waits until the car is grounded and throttle is non-zero before the boost starts.
        while (IsCarFlying || _vehicleController.throttleInput == 0)
        {
            yield return null;
        }

        IncreaseSpeedEffect = AddEffect(EffectType.IncreaseSpeed, true);
        IncreaseSpeedEffect.isUsed = true;

        _vehicleController.BoostKoeff = _abilitiesSettings.SedanChangeSpeedOnStartKoeff;
        _vehicleController.VehicleSpeed.BmwSpeedBoostApplied = true;

        var totalTime = _abilitiesSettings.SedanTimeIncreaseSpeedOnStart;
        var timeLeft = totalTime;

        var opacity = 0f;
        speedEffect.enabled = true;
        // The overlay opacity moves 4 per second toward on or off with the throttle, so it fully
        // appears or fades in 0.25 seconds; it is drawn at 0.45 times that value.
        while (timeLeft > 0)
        {
            if (_vehicleController.throttleInput > 0)
            {
                opacity += 4.0f * Time.deltaTime;
            }
            else
            {
                opacity -= 4.0f * Time.deltaTime;
            }

            opacity = Mathf.Clamp01(opacity);

            speedEffect.material.SetFloat(opacityProperty, 0.45f * opacity);

            timeLeft -= Time.deltaTime;
            // Progress counts down from 1 to 0 as the boost runs out.
            IncreaseSpeedEffect.progress = timeLeft / totalTime;
            yield return null;
        }

        _vehicleController.VehicleSpeed.BmwSpeedBoostApplied = false;
        _vehicleController.BoostKoeff = 1f;

        IncreaseSpeedEffect.isDone = true;
        RemoveEffect(IncreaseSpeedEffect);
        IncreaseSpeedEffect = null;

        // After the boost the overlay fades from 0.45 to 0 over 0.25 seconds before it is turned
        // off.
        timeLeft = 1;
        while (timeLeft > 0)
        {
            speedEffect.material.SetFloat(opacityProperty, 0.45f * timeLeft);
            timeLeft -= 4.0f * Time.deltaTime;
            yield return null;
        }
        speedEffect.enabled = false;
    }

    /// <summary>
    /// In GrabPoints mode, copies this car's score (the number of items in its scoreboard entry,
    /// matched by UnitId) to the car and its widgets.
    /// </summary>
    private void ScoreboardStateHolderOnOnUpdateState()
    {
        if (GameModePicker.GameMode == GameMode.GrabPoints)
        {
            var score = _scoreboardStateHolder.State.Players.FirstOrDefault(x => x.UnitId == UnitId);
            if (score != null)
            {
                CurrScore = score.Items.Count;
                if (_healthbar != null)
                {
                    _healthbar.Score = score.Items.Count;
                }

                if (_offscreenIndicator != null)
                {
                    _offscreenIndicator.Score = score.Items.Count;
                }
            }
        }
    }

    /// <summary>
    /// Turns the hit box back on only after the car no longer overlaps another car, checked once
    /// per frame.
    /// </summary>
    public void TurnOnColliderSafely()
    {
        StartCoroutine(TurnOnColliderSafelyCr());
    }

    private IEnumerator TurnOnColliderSafelyCr()
    {
        while (_collisionChecker.CollidingWithCar())
        {
            yield return null;
        }

        damageable.hitBox.enabled = true;
    }

    /// <summary>
    /// The particle emission rate is 30 per second while the flag is set and 0 otherwise.
    /// </summary>
    void SetOnFire(bool isOn)
    {
        var emitter = fireEffect.emission;
        emitter.rateOverTime = isOn ? 30 : 0;
    }

    void SetIsHealed(bool isOn)
    {
        var emitter = healEffect.emission;
        emitter.rateOverTime = isOn ? 30 : 0;
    }

    /// <summary>
    /// Per-frame work: health bar, target sync, the main player's HUD, camera and flight tracking,
    /// remote audio range, the synced particle flags, and the timeouts of heal effects.
    /// </summary>
    void Update()
    {
        // Nothing runs while disconnected from Photon.
        if (PhotonNetwork.connected == false)
            return;

        UpdateHealthBar();

        // The local target selector's choice overrides the value received over the network
        // whenever it has a target.
        if (WeaponController.TurretController.TargetSelector != null &&
            WeaponController.TurretController.TargetSelector.targetCar != null)
        {
            WeaponController.targetCar = WeaponController.TurretController.TargetSelector.targetCar;
        }       
        
        // update GUI
        if (IsMainPlayer)
        {
            // update target area
            var ammoMax = Mathf.Clamp(WeaponController.WeaponUpgradeDef.Ammo, 0, 10);
            
            // The camera keeps the selected target in view as a secondary target.
            if (TargetSelector.enabled)
            {
                if (TargetSelector.targetCar != null)
                {
                    camController.smoothFollow.secondaryTarget = TargetSelector.targetCar.transform;
                }
                else
                {
                    camController.smoothFollow.secondaryTarget = null;
                }
            }

            // Without a target area the rest of this frame's update is skipped, including flight
            // tracking and the heal timeouts.
            if (TargetArea.instance == null)
            {
                Debug.Log("TargetArea.instance == null");
                return;
            }

            TargetArea.instance.SetMaxAmmo(ammoMax);
            TargetArea.instance.ammoBlock.SetActive(WeaponController.WeaponUpgradeDef.Ammo > 0);
            // Small magazines show the exact fraction; with 10 or more rounds it is shown in
            // tenths. For example, 37 of 50 gives 37 * 10 / 50 = 7 with whole-number division,
            // plus 1, so 0.8.
            if (WeaponController.WeaponUpgradeDef.Ammo < 10)
            {
                TargetArea.instance.AmmoPercent = (float) WeaponController.ammo / WeaponController.WeaponUpgradeDef.Ammo;
            }
            else
            {
                TargetArea.instance.AmmoPercent = (WeaponController.ammo * 10 / WeaponController.WeaponUpgradeDef.Ammo + 1) / 10f;
            }

            TargetArea.instance.ReloadPercent = WeaponController.reloadTimer / WeaponController.WeaponUpgradeDef.ReloadTime;

            // Counts down backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = RecentlyDamagedPlayers.Count - 1; i >= 0; i--)
            {
                RecentlyDamagedPlayers[i].Time -= Time.deltaTime;
                if (RecentlyDamagedPlayers[i].Time <= 0)
                {
                    RecentlyDamagedPlayers.RemoveAt(i);
                }
            }

            if (IsCarFlying)
            {
                FlightTimer += Time.deltaTime;
            }
            else
            {
                // On landing after more than 0.75 seconds in the air, a flight in which this car
                // dealt damage counts once; both trackers then reset.
                if (IsCarFlyingForLong && DealtDamageInAir)
                {
                    _battleResultsCollector.OnFlightDamage();
                }

                DealtDamageInAir = false;
                FlightTimer = 0;
            }
        }
        else if (Player != null)
        {
            // A remote car's engine audio plays only within 20 units of the local player; squared
            // distance is compared with 20 * 20.
            _vehicleAudioScript.DoAudio = (Player.transform.position - transform.position).sqrMagnitude < 20 * 20;
        }

        SetOnFire(isOnFire);
        SetIsHealed(isHealed);

        // Each heal effect's progress rises from -1.5 toward 0; those reaching 0 are removed.
        foreach (var keyValue in healEffects)
        {
            keyValue.Value.progress += Time.deltaTime;
            if (keyValue.Value.progress >= 0)
            {
                toRemove.Add(keyValue.Key);
                RemoveEffect(keyValue.Value);
            }
        }


        foreach (var id in toRemove)
        {
            healEffects.Remove(id);
        }
        toRemove.Clear();
    }

    /// <summary>
    /// Unregisters the car: raises the destroyed event, removes its effects from the HUD, leaves
    /// PlayersList, destroys its widgets, clears Player if it was this car, and unsubscribes from
    /// the scoreboard.
    /// </summary>
    private void OnDestroy()
    {
        OnCarScriptDestroyed(this);
        if (IsMainPlayer)
        {
            foreach (var effect in currentEffects)
            {
                _hud.RemoveEffect(effect);
            }
        }

        PlayersList.Remove(this);
        _healthbarSpawner.ForceDestroy();

        _targetMarkerSpawner.ForceDestroy();
        _targetOffscreenIndicatorSpawner.ForceDestroy();

        // Player is cleared only when it points at this car, so a newer main car is left alone.
        if (IsMainPlayer && Player == this)
        {
            Player = null;
        }

        // The null check matters in case the injected field was never filled.
        if (_scoreboardStateHolder != null)
        {
            _scoreboardStateHolder.OnUpdateState -= ScoreboardStateHolderOnOnUpdateState;
        }
    }

    /// <summary>
    /// Resets the local player's car, if there is one.
    /// </summary>
    public static void ResetVehicle()
    {
        if (Player != null && Player.IsMainPlayer)
        {
            Player.ResetThisVehicle();
        }
    }

    /// <summary>
    /// Only the owner restores the car's pose and repairs its visual damage.
    /// </summary>
    public void ResetThisVehicle()
    {
        if (photonView.isMine == false)
            return;

        _carRestoreScript.ResetCar();
        _vehicleDamage.Repair();
    }

    /// <summary>
    /// Linear scan of PlayersList by view id; returns null when the car is not listed.
    /// </summary>
    public static CarScript GetByViewId(int viewId)
    {
        for (int i = 0; i < PlayersList.Count; i++)
        {
            var item = PlayersList[i];
            if (item.ViewId == viewId)
                return item;
        }

        return null;
    }

    /// <summary>
    /// Finds the first car with this UnitId, or null.
    /// </summary>
    public static CarScript GetByUnitId(int unitId)
    {
        return PlayersList.FirstOrDefault(x => x.UnitId == unitId);
    }

    public int ViewId
    {
        get { return PhotonView.viewID; }
    }

    /// <summary>
    /// Filtered lazily over PlayersList, so each enumeration reflects the list at that time.
    /// </summary>
    public IEnumerable<CarScript> Enemies
    {
        get { return PlayersList.Where(x => x.Team != Team); }
    }

    public IEnumerable<CarScript> Teammates
    {
        get { return PlayersList.Where(x => x.Team == Team); }
    }

    /// <summary>
    /// Owned by this client and not a bot; owned bots fail this test.
    /// </summary>
    public bool IsMainPlayer
    {
        get { return PhotonView.isMine && _isBot == false; }
    }

    public bool IsBot
    {
        get { return _isBot; }
        set { _isBot = value; }
    }

    /// <summary>
    /// Only the owner destroys the car over the network; other clients do nothing.
    /// </summary>
    public void DestroyCar()
    {
        if (PhotonView.isMine == false)
            return;

        PhotonNetwork.Destroy(PhotonView);
    }

    /// <summary>
    /// Holds the car before a match: it disables invisibility, stops the car, hides the body at
    /// once, and starts a 1000 second reset that the ResetTimer RPC is expected to end. It then
    /// places the car at its spawn point right away.
    /// </summary>
    public void ResetBeforeMatch()
    {
        var invisibilityEffect = GetComponentInChildren<CarInvisibilityEffect>();
        if (invisibilityEffect)
        {
            invisibilityEffect.Disable();
        }

        if (IsMainPlayer)
        {
            if (aura != null)
            {
                aura.SetAuraEnabled(false);
            }

            CarSmoke.gameObject.SetActive(true);
            camController.mode = VehicleCameraController.Mode.LookAt;
        }

        // Velocity is zeroed through the damageable's rigidbody, so the car stands still at the
        // spawn.
        damageable._rigidbody.velocity = Vector3.zero;
        damageable._rigidbody.angularVelocity = Vector3.zero;

        _bodyChanger.FadeOut(0);

        if (_resetAfterDeath != null)
        {
            StopCoroutine(_resetAfterDeath);
        }

        _carFlares.gameObject.SetActive(false);

        // beforeMatch makes the reset run even in modes with resets disabled and puts the main
        // player's camera into the overview.
        _resetAfterDeath = StartCoroutine(ResetAfterDeath(1000, true));

        SetupSpawn();
    }

    public CollisionChecker CollisionChecker => _collisionChecker;

    /// <summary>
    /// After a master client change, the owner turns its vehicle controller back on.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (photonView.isMine)
        {
            _vehicleController.enabled = true;
        }
    }
}
