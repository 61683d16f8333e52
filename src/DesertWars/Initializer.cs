using System;
using System.Collections.Generic;
using Common.Logging;
using LordaraLib.ChatClient;
using LordaraLib.ClientConfig;
using LordaraLib.ServerClientUtils;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using Newtonsoft.Json;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    // The game's boot: the first scene's object that registers the services the scripts resolve from the container.
    public class Initializer : MonoBehaviour
    {
        [SerializeField] private Gui _gui;
        [SerializeField] private Rarity _rarity;
        [SerializeField] private SwitchCamerasWithAnim _switchCamerasWithAnim;
        [SerializeField] private DefinitionsContainer _definitionsContainer;
        [SerializeField] private AdsManager _adsManager;
        [SerializeField] private PhotonServerInterface _photonServerInterface;
        [SerializeField] private ScoreboardStateHolder _scoreboardStateHolder;
        [SerializeField] private HUD _hud;
        [SerializeField] private CameraStack _cameraStack;
        [SerializeField] private ChestAnimator _chestAnimator;
        [SerializeField] private GarageCameraController _garageCameraController;

        private SharedTime _sharedTime;
        private UpgradesModule _upgradesModule;
        private DesertWarsQuestsModule _questsModule;
        private CarsModule _carsModule;

        public static Initializer Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            var container = ContainerHolder.Container;
            container.RegisterInstance(_gui);
            container.RegisterInstance(_rarity);
            container.RegisterInstance(_switchCamerasWithAnim);
            container.RegisterInstance(_definitionsContainer);
            container.RegisterInstance(_adsManager);
            var config = Load<Config>("Config");
            container.RegisterInstance(config);
            var defs = _definitionsContainer.Defs;
            container.RegisterInstance(defs);
            var localization = new LocalizationData(_definitionsContainer.LocalizationDefContainer);
            container.RegisterInstance(localization);
            container.RegisterInstance(new SpritesDatabase());
            _sharedTime = new SharedTime();
            container.RegisterInstance(_sharedTime);

            // The player's profile: a new player's, as nothing is saved between runs.
            var profile = Load<UserProfile>("UserProfile");
            var money = new MoneyModule(defs, profile.Money);
            var weapons = new WeaponsModule(defs, profile.Weapons, money);
            var cars = _carsModule = new CarsModule(defs, profile.Cars, money, weapons);
            _upgradesModule = new UpgradesModule(defs, profile.Upgrades, _sharedTime, money, cars, weapons);
            container.RegisterInstance(money);
            container.RegisterInstance(weapons);
            container.RegisterInstance(cars);
            container.RegisterInstance(_upgradesModule);
            var experience = new ExperienceModule(defs, profile.Experience, cars, _upgradesModule);
            container.RegisterInstance(experience);
            var statistics = new GameStatisticsModule(defs, profile.Statistics);
            container.RegisterInstance(statistics);
            container.RegisterInstance(new ChipModule(defs, profile.Chips));
            var achievements = new AchievementModule(defs, profile.Achievements, _sharedTime, money);
            _questsModule = new DesertWarsQuestsModule(defs, profile.Quests, _sharedTime, money, achievements);
            container.RegisterInstance(achievements);
            container.RegisterInstance(_questsModule);
            var tutorial = new TutorialModule(defs, profile.Tutorial, cars);
            container.RegisterInstance(tutorial);
            container.RegisterInstance(new FreeStuffModule(defs, profile.FreeStuff, _sharedTime, money));
            container.RegisterInstance(new OffersModule(defs, profile.Offers, _sharedTime, money));
            var chests = new DesertWarsChestModule(defs, money);
            container.RegisterInstance(chests);
            container.RegisterInstance(new ChestSlotsModule(defs, profile.ChestSlots, _sharedTime, money, chests, _questsModule));
            container.RegisterInstance(new DesertWarsDailyRewardModule(defs, profile.DailyRewards, _sharedTime, money, chests));
            container.RegisterInstance(new TokenShopModule(defs, profile.TokenShop, _sharedTime, money));
            var notifications = new NotificationModule(defs, profile.Notifications);
            var leaderboard = new DesertWarsLeaderboardModule(defs, profile.Leaderboard, notifications);
            var kingChest = new KingChestModule(defs, profile.KingChest, _sharedTime, money);
            container.RegisterInstance(notifications);
            container.RegisterInstance(leaderboard);
            container.RegisterInstance(kingChest);
            container.RegisterInstance(new BattleResultsModule(defs, profile.BattleResults, money, kingChest, leaderboard, experience, statistics, tutorial, _questsModule));
            container.RegisterInstance(new RateGameModule(defs, profile.RateGame, statistics));
            container.RegisterInstance(new PromoModule(defs, money));

            var purchaser = new Purchaser();
            container.RegisterInstance(purchaser);
            container.RegisterInstance(new PremiumModule(defs, purchaser));
            container.RegisterInstance(new PlayerIdentity(profile.Identity, _sharedTime, purchaser));
            container.RegisterInstance(new DialogUtils(localization));
            container.RegisterInstance(gameObject.AddComponent<UpdateProvider>());
            container.RegisterInstance(new LineData());
            // The device's services and the game server's request queue, for a player new on this machine.
            container.RegisterInstance(new RequestQueue(Guid.NewGuid()));
            // The game servers: their pings, the messages to and from the one picked, and its scoreboard.
            container.RegisterInstance(new PingServers(config.PhotonServers));
            container.RegisterInstance(_photonServerInterface);
            container.RegisterInstance(_scoreboardStateHolder);
            container.RegisterInstance(new GooglePlayLoginIntegration());
            container.RegisterInstance(new AndroidNotifications());
            container.RegisterInstance(new NotificationsTracker());
            container.RegisterInstance(new QualitySettingsManager());
            // The battle's unit names, spawn points and abilities' tuning.
            container.RegisterInstance(new NamesHolderRegistry());
            container.RegisterInstance(new SpawnPointsRegistry());
            container.RegisterInstance(new AbilitiesSettings());
            // The battle levels' and the menu's loading; the menu opens before the results collector starts, so it finds the
            // battle the last run left.
            var levelInitializer = gameObject.AddComponent<LevelInitializer>();
            container.RegisterInstance(levelInitializer);
            container.RegisterInstance<LocalE2CLevelController>(levelInitializer);
            container.RegisterInstance(gameObject.AddComponent<MenuInitializer>());
            // The battle's HUD with its target frame, the main camera, the device's storage, the results a battle collects, and
            // the cars' target choice spread over frames.
            container.RegisterInstance(_hud);
            container.RegisterInstance("TargetArea", (RectTransform)_hud.targetArea.transform);
            container.RegisterInstance(_cameraStack);
            container.RegisterInstance(new Storage());
            container.RegisterInstance(gameObject.AddComponent<BattleResultsCollector>());
            container.RegisterInstance(gameObject.AddComponent<TargetSelectionDispatcher>());
            // The menu: the chests' show, the garage camera, the notices queued for the menu, the premium shop's purchases,
            // the studio's log and the chests' odds.
            container.RegisterInstance(_chestAnimator);
            container.BuildUp(_chestAnimator);
            container.RegisterInstance(_garageCameraController);
            container.RegisterInstance(gameObject.AddComponent<DesertWarsNotificationsManager>());
            container.RegisterInstance(new PremiumShopModule());
            container.RegisterInstance(LogManager.GetLogger<Initializer>());
            container.RegisterInstance(gameObject.AddComponent<LootboxProbability>());
            // The top bar's league and the chat's client, whose component raises its events each frame.
            container.RegisterInstance(new HonorPointsCalculator(leaderboard, localization, container.Resolve<SpritesDatabase>()));
            container.RegisterInstance(gameObject.AddComponent<ChatClientUnity>().Client);
            purchaser.Initialize(Load<List<Purchaser.Product>>("Products"));
            // The shared logic's timers are checked once a second, so an upgrade whose time is up reads as over
            // until it is finished, and the quests' views redraw their timers.
            InvokeRepeating(nameof(UpdateSharedLogic), 1f, 1f);
            Debug.Log("Initializer: services registered");
        }

        // The menu's show cars, of the active car, in the garage: the garage's and the one behind the menu.
        public void LoadMenuCarsAndStuff()
        {
            var state = _carsModule.ActiveCarClone;
            var garage = GameObject.FindWithTag("Garage").transform;
            SetupCarScreen.GarageCar = Instantiate(Resources.Load<GameObject>("Car"), garage).GetComponent<BodyChanger>();
            SetupCarScreen.CurrentCar = Instantiate(Resources.Load<GameObject>("Car"), garage).GetComponent<BodyChanger>();
            foreach (var car in new[] { SetupCarScreen.GarageCar, SetupCarScreen.CurrentCar })
            {
                car.GetComponent<CarScript>().ApplyCarState(state);
                car.ApplyCarState(state);
            }
        }

        private void UpdateSharedLogic()
        {
            _upgradesModule.Update(_sharedTime.Now);
            _questsModule.Update();
        }

        private static T Load<T>(string resource)
        {
            return JsonConvert.DeserializeObject<T>(Resources.Load<TextAsset>(resource).text);
        }
    }
}
