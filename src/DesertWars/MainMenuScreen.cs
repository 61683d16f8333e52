/*
 * Runs the main menu: chest slots, the king chest and battle crate roulette, offer banners, and
 * the navigation buttons with their notification badges. Awake injects dependencies and subscribes
 * to module events, which OnDestroy undoes. Awake also creates four chest slots and fills the
 * action map used by CreateControls. OnEnable registers any unfinished battle result, either from
 * memory or from a Base64 MessagePack save in storage, and refreshes the chest labels. Update does
 * its work once per change of the clock's second: it handles cooldowns, price resets, shop
 * refreshes and badges. Chest opening goes through SharedLogicCommand and ChestAnimator.
 */
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;
using LordaraLib.ClientConfig;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using S;
using MessagePack;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class MainMenuScreen : MenuScreenBase, IScreen
    {
        [Inject] private UpgradesModule _upgradesModule;
        [Inject] private LocalizationData _localizationData;
        [Inject] private ChestSlotsModule _chestSlotsModule;
        [Inject] private PremiumShopModule _premiumShopModule;
        [Inject] private MoneyModule _moneyModule;
        [Inject] private OffersModule _offersModule;
        [Inject] private SharedTime _sharedTime;
        [Inject] private BattleResultsModule _battleResultsModule;
        [Inject] private KingChestModule _kingChestModule;
        [Inject] private TokenShopModule _tokenShopModule;
        [Inject] private DesertWarsQuestsModule _questModule;
        [Inject] private AchievementModule _achievementModule;
        [Inject] private DesertWarsDailyRewardModule _dailyRewardModule;
        [Inject] private FreeStuffModule _freeStuffModule;
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;
        [Inject] private DesertWarsChestModule _chestModule;
        [Inject] private RateGameModule _rateGameModule;
        [Inject] private Config _config;
        [Inject] private Storage _storage;
        [Inject] private BattleResultsCollector _battleResultsCollector;
        [Inject] private ChestAnimator _chestAnimator;
        [Inject] private SwitchCamerasWithAnim _switchCamerasWithAnim;

        [SerializeField] private GameObject _chestSlotPrefab;
        [SerializeField] private Button _kingChestButton;
        [SerializeField] private Button _spinBattleChestButton;
        [SerializeField] private Button _battleChestInfoButton;
        [SerializeField] private TextMeshProUGUI _rollChestPrice;
        [SerializeField] private TextMeshProUGUI _kingChestCounter;
        [SerializeField] private TextMeshProUGUI _cooldownText;
        [SerializeField] private TextMeshProUGUI _chestTimer;
        [SerializeField] private Slider _kingChestSlider;
        [SerializeField] private GameObject _cooldownBlocker;
        [SerializeField] private GameObject _highlight;
        [SerializeField] private GameObject _hasAnyUnlockSign;
        [SerializeField] private GameObject _carUpgradeSign;
        [SerializeField] private GameObject[] _kingChestCanOpenEffects;
        [SerializeField] private PackageOfferBanner _offerBanner;
        [SerializeField] private PackageOfferBanner _xmassBanner;
        [SerializeField] private CanvasGroup _battlePointsIndicator;
        [SerializeField] private Roulette _roulette;

        /// <summary>
        /// Initial and maximum capacity are both 128, so an append that would exceed 128 characters
        /// throws instead of growing the builder.
        /// </summary>
        private readonly StringBuilder _stringBuilder;
        /// <summary>
        /// The seconds value last handled by Update; a new value triggers the once-per-second
        /// refresh.
        /// </summary>
        private int _seconds;
        /// <summary>
        /// Holds the exact delegate passed to Subscribe so OnDestroy can unsubscribe it; a fresh
        /// lambda there would not match.
        /// </summary>
        private System.Action<OfferDef, List<ChestsRewardDef>> _onBuyOffer;

        public MainMenuScreen()
        {
            _stringBuilder = new StringBuilder(128, 128);
        }

        private void Awake()
        {
            // Must run first: every subscription below uses injected modules.
            ContainerHolder.Container.BuildUp(this);
            _upgradesModule.OnUpgradeFinished.Subscribe(CheckForUpgrading);
            _localizationData.OnChangeLocale += UpdateOffers;
            _chestSlotsModule.OnSlotsChanged.Subscribe(CheckForUnlocks);
            _premiumShopModule.OnPurchase.Subscribe(CheckForUnlocks);
            _moneyModule.OnChestCoinsChanged.Subscribe(UpdateChestMarker);
            
            // Creates slots 0 to 3 as siblings of the prefab under its parent; only slot 0 gets
            // its Tutorial enabled, and the prefab itself is deactivated afterwards.
            for (var i = 0; i < 4; i++)
            {    
                var chestSlot = Instantiate(_chestSlotPrefab);
                chestSlot.transform.SetParent(_chestSlotPrefab.transform.parent);
                if (i == 0)
                    chestSlot.GetComponent<Tutorial>().enabled = true;
                
                chestSlot.GetComponent<ChestSlot>().Init(i);
            }

            _chestSlotPrefab.SetActive(false);
            _kingChestButton.onClick.AddListener(OnKingChestClick);
            _spinBattleChestButton.onClick.AddListener(SpinBattleChestRoulette);
            _battleChestInfoButton.onClick.AddListener(()=>{_gui.Show<BattleCratePopup>();});
            
            // Offers are rebuilt only when new ones exist, while fake timers are updated on every
            // Awake.
            if (_offersModule.HasNewOffers()) 
                SharedLogicCommand.DesertWarsOffersModule.UpdateOffers();
            
            SharedLogicCommand.DesertWarsOffersModule.UpdateFakeTimers();
            
            // Assigns the stored delegate and subscribes it in one expression.
            _offersModule.OnBuyOffer.Subscribe(_onBuyOffer = (o, r) => { UpdateOffers(); });
            UpdateOffers();
            
            // The map from caption key to handler is filled before CreateControls is called; every
            // handler must fit UnityAction, which returns void.
            _actions = new Dictionary<string, UnityAction>()
            {
                {"League", OpenLeaderboard},
                {"QuestCaption", OpenQuests},
                {"Garage", OpenGarage},
                {"Shop", OpenPremium},
            };
            CreateControls();

            // Tutorial steps are attached at runtime to buttons 1 and 2; this class uses indexes 1
            // to 3, so _buttons needs at least four entries.
            var tutorial = _buttons[1].gameObject.AddComponent<Tutorial>();
            tutorial.Setup(TutorialStep.Question, Tutorial.ArrowSide.Top);

            tutorial = _buttons[2].gameObject.AddComponent<Tutorial>();
            tutorial.Setup(TutorialStep.CarUpgrade, Tutorial.ArrowSide.Top);
            
            // Resets the chest price at startup if due; Update repeats the check every second.
            if (_chestSlotsModule.CanResetPrice(_sharedTime.Now))
            {
                SharedLogicCommand.ChestSlotsModule.ResetPrice();
            }

            // Clears any battle results left in the module from an earlier battle.
            if (_battleResultsModule.Results != null)
            {
                SharedLogicCommand.BattleResultsModule.CleanResult();
            }
        }

        private void Start()
        {
            Debug.Log(Application.persistentDataPath);
        }

        private void OnEnable()
        {
            // Pending battle results are handled before the labels below are refreshed.
            CheckForUnprocessedBattleResult(_battleResultsCollector.BattleResult);
            CheckForUnlocks();
            // StringCache.builder is shared and ConcatFormat appends to it, so its length is reset
            // before each use.
            StringCache.builder.Length = 0;
            _rollChestPrice.SetText(StringCache.builder.ConcatFormat("{0} <sprite name=money_chest>", _chestSlotsModule.GetCurrentChestPrice()));
            UpdateChestMarker();
            // The fill is a fraction of StarsToOpen; for example, 3 stars out of 10 gives 0.3.
            _kingChestSlider.value = _kingChestModule.Stars / (float)KingChestModule.StarsToOpen;
            StringCache.builder.Length = 0;
            _kingChestCounter.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color>/{1}", _kingChestModule.Stars, KingChestModule.StarsToOpen));
        }

        private void Update()
        {
            // Frames within the same second skip all of this; only a change in the seconds
            // component runs the block.
            if (_seconds != _sharedTime.Now.Second)
            {
                if (_kingChestModule.IsInCooldown(_sharedTime.Now))
                {
                    // Inside this branch the cooldown check is already true, so the blocker is
                    // always activated here.
                    _cooldownBlocker.SetActiveFast(_kingChestModule.IsInCooldown(_sharedTime.Now));
                    _stringBuilder.Length = 0;
                    // The localized template receives the formatted remaining cooldown as its
                    // single argument.
                    _stringBuilder.ConcatFormat(_localizationData.Get("NextKingchestInTime"), StringCache.FormatTime(_kingChestModule.cooldown, _localizationData).ToString());
                    _cooldownText.SetText(_stringBuilder);
                }
                else
                {
                    _cooldownBlocker.SetActiveFast(false);
                }
                
                // After a reset, the price label is rebuilt so it shows the new price.
                if (_chestSlotsModule.CanResetPrice(_sharedTime.Now))
                {
                    SharedLogicCommand.ChestSlotsModule.ResetPrice();
                    StringCache.builder.Length = 0;
                    _rollChestPrice.SetText(StringCache.builder.ConcatFormat("{0} <sprite name=money_chest>", _chestSlotsModule.GetCurrentChestPrice()));
                }
                _stringBuilder.Length = 0;
                // The battle crate countdown is rewritten every second from the chest slots'
                // remaining time.
                _stringBuilder.ConcatFormat(_localizationData.Get("battle_crate_timer"), StringCache.FormatTime(_chestSlotsModule.RemainTime(_sharedTime.Now), _localizationData).ToString());
                _chestTimer.SetText(_stringBuilder);

                if (_tokenShopModule.CanRefresh(_sharedTime.Now))
                {
                    SharedLogicCommand.TokenShopModule.RefreshShop();
                }
                
                // Button 1 shows a badge if any quest, career quest, step or achievement reward is
                // ready, or if the daily reward is off cooldown.
                _buttons[1].ShowNotification(_questModule.AnyCompletedQuests || _questModule.AnyCompletedCareerQuests || _questModule.AnyCompleteSteps || _achievementModule.AnyRewardAvailable || !_dailyRewardModule.IsInCooldown(_sharedTime.Now));
                
                // Button 3 combines a free-stuff indicator with a badge that shows while the token
                // shop has not been seen since its last refresh.
                _buttons[3].ShowFreeIndicator(_freeStuffModule.HasAnyFreeStuff(_sharedTime.Now));
                _buttons[3].ShowNotification(!_tokenShopModule.IsSeenAfterRefresh());

                // Recorded last, so the next refresh waits for the following second.
                _seconds = _sharedTime.Now.Second;
            }
        }

        /// <summary>
        /// Undoes each Awake subscription, using the stored delegate for the offer event.
        /// </summary>
        private void OnDestroy()
        {
            _kingChestButton.onClick.RemoveAllListeners();
            _upgradesModule.OnUpgradeFinished.Unsubscribe(CheckForUpgrading);
            _localizationData.OnChangeLocale -= UpdateOffers;
            _offersModule.OnBuyOffer.Unsubscribe(_onBuyOffer);
            _chestSlotsModule.OnSlotsChanged.Unsubscribe(CheckForUnlocks);
            _premiumShopModule.OnPurchase.Unsubscribe(CheckForUnlocks);
            _moneyModule.OnChestCoinsChanged.Unsubscribe(UpdateChestMarker);
        }

        public void HighLight(bool show)
        {
            _highlight.SetActiveFast(show);
        }

        private void UpdateOffers()
        {
            // The personal offer goes to the first banner and the weekly offer to the second.
            SetupOfferBanner(_offerBanner, OfferType.Personal);
            SetupOfferBanner(_xmassBanner, OfferType.Weekly);
        }

        private void SetupOfferBanner(PackageOfferBanner banner, OfferType type)
        {
            // Without an offer the banner is hidden; with one, SetOffer receives the current
            // offer.
            if (_offersModule.HasOffer(type))
            {
                var offer = _offersModule.GetCurrentOffer(type);
                banner.SetOffer(offer);
            }
            else
            {
                banner.gameObject.SetActive(false);
            }
        }

        private void UpdateChestMarker()
        {
            // The indicator is visible only when the coins cover the price: at price 100, 100
            // coins gives alpha 1 and 99 coins gives 0.
            _battlePointsIndicator.alpha = _chestSlotsModule.GetCurrentChestPrice() > _moneyModule.ChestCoins ? 0 : 1;
        }

        private void CheckForUnlocks()
        {
            // The two unlock checks return arrays, so any non-empty result counts as an available
            // unlock.
            var hasAnyUnlock = _carsModule.HasCarReadyForUpgrade() || _carsModule.HasCarReadyForUnlock().Length > 0 || _weaponsModule.HasWeaponReadyForUpgrade() || _weaponsModule.HasWeaponReadyForUnlock().Length > 0;
            _hasAnyUnlockSign.SetActiveFast(hasAnyUnlock);
            _buttons[2].ShowNotification(hasAnyUnlock);
        }

        /// <summary>
        /// Adapts the upgrade event's signature; the info argument is ignored.
        /// </summary>
        private void CheckForUpgrading(UpgradeInfo info)
        {
            CheckForUpgrading();
        }
        
        private void CheckForUpgrading()
        {
            _carUpgradeSign.SetActiveFast(_upgradesModule.CurrentUpgrade != null);
            _buttons[2].ShowUpgradeIndicator(_upgradesModule.CurrentUpgrade != null);
        }

        private void OnKingChestClick()
        {
            // The checks run in order: during cooldown the click does nothing, and if the chest
            // cannot be opened yet the info popup is shown instead.
            if (_kingChestModule.IsInCooldown(_sharedTime.Now))
            {
                return;
            }
            if (!_kingChestModule.CanOpen())
            {
                _gui.Show<SuperChestPopupScreen>();
                return;
            }
            var rewards = SharedLogicCommand.KingChestModule.TryOpenChest();
            // The king chest always uses the "chest_crown" definition and is shown as a Champion
            // chest.
            var chestDef = _chestModule.GetChestByTag("chest_crown");
            _chestAnimator.ShowChest(ChestType.Champion, chestDef, rewards);
            foreach (var effect in _kingChestCanOpenEffects)
            {
                // After opening, the effects reflect whether another opening is already possible.
                effect.SetActiveFast(_kingChestModule.CanOpen());
            }
            CheckForUnlocks();
        }

        private void SpinBattleChestRoulette()
        {
            if (!_chestSlotsModule.CanRollForChest())
            {
                _gui.Show<BattleCratePopup>();
                return;
            }

            // The tag is read before RollForChest runs, so the chest shown is the one that was
            // current when the roll was made.
            var tag = _chestSlotsModule.GetCurrentChestTag();
            var rewards = SharedLogicCommand.ChestSlotsModule.RollForChest();
            // A null roll leaves input enabled and shows nothing.
            if (rewards == null)
                return;
            var es = EventSystem.current;
            // UI input is off for the whole spin; the captured instance is re-enabled in the
            // roulette's completion callback, after the chest is shown.
            es.enabled = false;

            var chestDef = _chestModule.GetChestByTag(tag);
            _roulette.Spin((ChestType)chestDef.ChestRarity, () =>
            {
                _chestAnimator.ShowChest((ChestType) chestDef.ChestRarity, chestDef, rewards);
                es.enabled = true;
            });
        }

        /// <summary>
        /// A void wrapper so it fits UnityAction in the action map; DoOpenGarage returns the screen
        /// for code that needs it.
        /// </summary>
        public void OpenGarage()
        {
            DoOpenGarage();
        }

        public SetupCarScreen DoOpenGarage()
        {
            return _gui.Show<SetupCarScreen>(GuiScreenType.SetupCarScreen);
        }

        public void OpenSettings()
        {
            _gui.Show<SettingsScreen>();
        }

        public void OpenLeaderboard()
        {
            // In local-state mode a message box is shown instead of the leaderboard.
            if (_config.UseLocalState)
            {
                MessageBoxDef messageBoxDef = new MessageBoxDef
                {
                    Caption = "Offline mode",
                    Description = "Please disable offline mode in config",
                    ButtonALabel = "OK",
                    ButtonAAction = () => { }
                };
                MessageBoxScreen.Show(messageBoxDef);
                return;
            }
            _gui.Show<DesertWarsLeaderboard>(GuiScreenType.SetupCarScreen);
        }

        public void OpenProfile()
        {
            _gui.Show<ProfileScreen>();
        }

        public void OpenPremium()
        {
            // Picks the shop page by priority: free crate, then free hard money, then free soft
            // money, otherwise the premium page.
            if (_freeStuffModule.HasFreeCrate(_sharedTime.Now))
            {
                var premiumShop = _gui.Show<PremiumShopScreen>(GuiScreenType.SetupCarScreen);
                PremiumShopScreen.CameFrom = "MainMenu";
                premiumShop.ShowChestsScreen();
            }
            else if (_freeStuffModule.HasFreeMoney(_sharedTime.Now))
            {
                var premiumShop = _gui.Show<PremiumShopScreen>(GuiScreenType.SetupCarScreen);
                PremiumShopScreen.CameFrom = "MainMenu";
                premiumShop.ShowCrystalsScreen();
            }
            else if (_freeStuffModule.HasFreeSoftMoney(_sharedTime.Now))
            {
                var premiumShop = _gui.Show<PremiumShopScreen>(GuiScreenType.SetupCarScreen);
                PremiumShopScreen.CameFrom = "MainMenu";
                premiumShop.ShowSoftScreen();
            }
            else
            {
                var premiumShop = _gui.Show<PremiumShopScreen>(GuiScreenType.SetupCarScreen);
                PremiumShopScreen.CameFrom = "MainMenu";
                premiumShop.ShowPremiumScreen();
            }
        }

        public void OpenChestShop()
        {
            var premiumShop = _gui.Show<PremiumShopScreen>(GuiScreenType.SetupCarScreen);
            PremiumShopScreen.CameFrom = "MainMenu";
            premiumShop.ShowChestsScreen();
        }

        public void OpenQuests()
        {
            _gui.Show<QuestScreen>(GuiScreenType.SetupCarScreen);
        }

        private void CheckRateGame()
        {
            if (_rateGameModule.IsOfferToRateGame())
            {
                _gui.Show<RateGameScreen>();
            }
        }

        private void CheckForUnprocessedBattleResult(BattleResult battleResult)
        {
            // Two sources are checked: the collector's in-memory result, or a string saved in
            // storage when there is none in memory.
            if (battleResult != null)
            {
                // Registered only if the battle started and was not yet processed; setting
                // Processed stops later OnEnable calls from registering it again.
                if (battleResult.BattleStarted && !battleResult.Processed)
                {
                    SharedLogicCommand.BattleResultsModule.RegisterUnfinishedBattleResult(battleResult);
                    battleResult.Processed = true;
                }

                // The storage save is cleared whenever an in-memory result exists, whether or not
                // it was registered.
                ClearBattleResultSaveInStorage();
            }
            else
            {
                // The empty default means no save exists.
                var result = _storage.GetString("Battle_Result_Save", string.Empty);
                var hasSave = !string.IsNullOrEmpty(result);

                if (hasSave)
                {
                    // The saved string is Base64 text of a MessagePack-serialized BattleResult.
                    var bytes = Base64.Decode(result);
                    battleResult = MessagePackSerializer.Deserialize<BattleResult>(bytes);
                    SharedLogicCommand.BattleResultsModule.RegisterUnfinishedBattleResult(battleResult);
                    ClearBattleResultSaveInStorage();
                }
            }
        }

        private void ClearBattleResultSaveInStorage()
        {
            // Stores an empty string, which CheckForUnprocessedBattleResult reads as having no
            // save.
            _storage.SetString("Battle_Result_Save", string.Empty);
        }

        public void OnScreenEvent(ScreenEvent evt)
        {
            // Only the ShowCompleted event triggers the refresh below.
            if (evt != ScreenEvent.ShowCompleted)
                return;
            
            _switchCamerasWithAnim.Hide();

            var mainCamera = GameObject.FindWithTag("MainCamera");
            mainCamera.GetComponent<Camera>().enabled = true;
            
            CheckForUpgrading();
            CheckForUnlocks();
            CheckRateGame();

            // When the daily rewards page is due, the quest screen opens automatically.
            if (_dailyRewardModule.IsShowDailyRewardsPage(_sharedTime.Now))
            {
                _gui.Show<QuestScreen>(GuiScreenType.SetupCarScreen);
            }

            for (var i = 0; i < _kingChestCanOpenEffects.Length; i++)
            {
                _kingChestCanOpenEffects[i].SetActiveFast(_kingChestModule.CanOpen());
            }
        }
    }
}
