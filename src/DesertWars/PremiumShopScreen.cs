/*
 * Runs the shop panel and its five tabs, which are mapped to show methods in Awake: daily token
 * deals, chests, soft-currency packs, hard-currency packs and premium packs. Awake wires the tab
 * actions and raises a blocker. Update waits until the Purchaser reports it is initialized, then
 * builds every item list once, hides the blocker and sets _isInitialized. From then on,
 * UpdateFreeStuff recomputes the free-reward badges and the particles for the tab stored in
 * _currentTab; it is called on enable, on ad claims and by each tab method. Every frame, Update
 * also sets the title tint and the deal timer, and sends a shop refresh when one is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Logging;
using DesertWars;
using DG.Tweening;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Events;

namespace DesertWars
{
    public partial class PremiumShopScreen : TabPanel
    {
        [Inject] private SharedTime _sharedTime;
        [Inject] private DialogUtils _dialogUtils;

        /// <summary>
        /// In this class these labels are only switched on, in Awake.
        /// </summary>
        [SerializeField] private GameObject[] _noAdsTxt;

        /// <summary>
        /// Index of the tab last opened through a Show method; UpdateFreeStuff plays particles only
        /// on items of this tab. It starts at 0, which is also the tab Update shows after building
        /// the lists unless a Show method ran earlier.
        /// </summary>
        private int _currentTab;

        #region Injections

        [Inject] private LordaraLib.UI.Gui _gui;

        [Inject] private MoneyModule _moneyModule;
        [Inject] private TokenShopModule _tokenShopModule;
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;

        [Inject] private DesertWarsChestModule _lootboxModule;

        [Inject] private FreeStuffModule _freeStuffModule;

        [Inject] private LordaraLib.SharedLogic.Definitions _definitions;
        [Inject] private LocalizationData _localizationData;

        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private ILog _log;

        [Inject] private Purchaser _purchaser;

        [Inject] private GameStatisticsModule _gameStatisticsModule;

        [Inject] private DesertWarsQuestsModule _questModule;

        /// <summary>
        /// Chest tags in display order. Index 0 is built from the free chest prefab, and each index
        /// is also passed to UpdatePrice, so reordering changes both. Every tag must exist in
        /// ChestDefs, or First throws.
        /// </summary>
        private static readonly string[] premiumChests =
        {
            "chest_free",
            "chest_golden",
            "chest_mega",
            "chest_supreme"
        };

        #endregion

        [SerializeField] private Transform _tokenShopContainer;
        [SerializeField] private Transform _lootboxContainer;
        [SerializeField] private Transform _softMoneyContainer;
        [SerializeField] private Transform _hardMoneyContainer;
        [SerializeField] private Transform _premiumContainer;

        /// <summary>
        /// Covers the shop from Awake until the Purchaser is initialized.
        /// </summary>
        [SerializeField] private GameObject _blocker;

        [SerializeField] private TokenShopItem _tokenShopItemPrefab;
        [SerializeField] private PremiumShopItem _premiumItemPrefab;
        [SerializeField] private SoftMoneyShopItem _softMoneyItemPrefab;
        [SerializeField] private MoneyShopItem _hardMoneyItemPrefab;
        [SerializeField] private LootboxShopItem _lootboxItemPrefab;
        [SerializeField] private LootboxShopItem _freeLootboxItemPrefab;

        [SerializeField] private TMP_Text _shopTitle;

        /// <summary>
        /// The three daily-deal slots, kept so RetryItemPurchase can find a slot by item id.
        /// </summary>
        private List<TokenShopItem> _tokenShopItems = new List<TokenShopItem>();

        /// <summary>
        /// Set once Update has built the item lists; UpdateFreeStuff returns early until then.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Title tint used while no subscription is active; white is used otherwise.
        /// </summary>
        private readonly Color _noPremColor = new Color(252.0f / 255.0f, 202.0f / 255.0f, 74.0f / 255.0f);

        [SerializeField] private GameObject _freeSoftMoney;
        [SerializeField] private GameObject _freeMoney;
        [SerializeField] private GameObject _freeCrate;
        [SerializeField] private RectTransform _perksBackground;

        [SerializeField] private TMP_Text _tokenShopTimer;

        private readonly StringBuilder _stringBuilder = new StringBuilder();

        private void Awake()
        {
            // Must run first, because the rest of Awake and the later OnEnable use injected
            // fields.
            ContainerHolder.Container.BuildUp(this);

            // The templates are switched off so they stay invisible and every clone made by
            // Instantiate starts inactive. Update then sets fields such as slotId and Def before
            // it activates each clone.
            _tokenShopItemPrefab.gameObject.SetActive(false);
            _premiumItemPrefab.gameObject.SetActive(false);
            _lootboxItemPrefab.gameObject.SetActive(false);
            _freeLootboxItemPrefab.gameObject.SetActive(false);

            _hardMoneyItemPrefab.gameObject.SetActive(false);
            _softMoneyItemPrefab.gameObject.SetActive(false);

            _blocker.SetActiveFast(true);

            // Maps string keys to the tab-showing methods; the map is filled before CreateControls
            // runs.
            _actions = new Dictionary<string, UnityAction>
            {
                { "CardsShop_DailyDeals", ShowTokenShopScreen },
                { "Lootboxs", ShowChestsScreen },
                { "bank_inapp", ShowSoftScreen },
                { "bank_real", ShowCrystalsScreen },
                { "premium_caption", ShowPremiumScreen },
            };

            CreateControls();

            for (int i = 0; i < _noAdsTxt.Length; i++)
            {
                _noAdsTxt[i].SetActive(true);
            }

            // Keeps the current width and fixes the height at 450; the Vector3 is converted to a
            // Vector2, dropping z.
            _perksBackground.sizeDelta = new Vector3(_perksBackground.rect.width, 450, 0);
        }

        /// <summary>
        /// Closes an OfferScreen on top of the dialog stack. The match is on the exact type only,
        /// so subclasses stay open. It then subscribes the handlers that OnDisable removes.
        /// </summary>
        private void OnEnable()
        {
            if (_gui.TopDialog != null && _gui.TopDialog.GetType() == typeof(OfferScreen))
            {
                _gui.Close(_gui.TopDialog.gameObject);
            }

            _moneyModule.OnOutOfMoney.Subscribe(OnOutOfMoney);
            _freeStuffModule.OnAdsStuffClaimed.Subscribe(UpdateFreeStuff);

            // Refreshes the token shop right away if its timer has run out, so the deals are
            // current when the panel opens.
            if (_tokenShopModule.CanRefresh(_sharedTime.Now))
            {
                SharedLogicCommand.TokenShopModule.RefreshShop();
            }

            // Before the first build in Update, this call returns at once.
            UpdateFreeStuff(FreeStuffModule.CooldownTypes.Chest);
        }

        /// <summary>
        /// Recomputes free availability for chests, soft money and premium money. A category counts
        /// as free when either its daily cooldown or its ads cooldown is not running; for example,
        /// a used daily reward with an ad ready still gives true.
        /// </summary>
        private void UpdateFreeStuff(FreeStuffModule.CooldownTypes cooldownTypes)
        {
            if (_isInitialized == false)
            {
                return;
            }

            bool freeCrate = _freeStuffModule.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Chest,
                                 _sharedTime.Now) == false
                             || _freeStuffModule.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Chest,
                                 _sharedTime.Now) == false;

            bool freeSoftMoney =
                _freeStuffModule.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Soft, _sharedTime.Now) == false
                || _freeStuffModule.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Soft,
                    _sharedTime.Now) == false;

            bool freeMoney =
                _freeStuffModule.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Premium, _sharedTime.Now) == false
                || _freeStuffModule.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Premium,
                    _sharedTime.Now) == false;

            _freeCrate.SetActiveFast(freeCrate);
            _freeSoftMoney.SetActiveFast(freeSoftMoney);
            _freeMoney.SetActiveFast(freeMoney);

            // Tab buttons get a free badge for chests and hard money only; soft money drives just
            // the _freeSoftMoney object.
            _buttons[(int) ShopTabNumbers.Lootboxes].ShowFreeIndicator(freeCrate);
            _buttons[(int) ShopTabNumbers.Hard].ShowFreeIndicator(freeMoney);

            var seenNewCards = _tokenShopModule.IsSeenAfterRefresh();
            // The notification shows until SetSeen is sent after a refresh, as ShowTokenShopScreen
            // does.
            _buttons[(int) ShopTabNumbers.Tokens].ShowNotification((seenNewCards == false));

            // Each child of the container is expected to carry the item component; otherwise
            // GetComponent returns null and the IsFree check throws. Particles play only on a free
            // item, only when a free chest is available and only while the chests tab is current;
            // every other item has them stopped.
            foreach (Transform item in _lootboxContainer.transform)
            {
                var lootbox = item.GetComponent<LootboxShopItem>();

                if ((_currentTab == (int) ShopTabNumbers.Lootboxes) && freeCrate && lootbox.IsFree)
                {
                    lootbox.ShowParticles();
                }
                else
                {
                    lootbox.HideParticles();
                }
            }

            // Same rule for soft packs, shown only on the soft tab.
            foreach (Transform item in _softMoneyContainer.transform)
            {
                var money = item.GetComponent<SoftMoneyShopItem>();

                if (_currentTab == (int) ShopTabNumbers.Soft && freeSoftMoney && money.IsFree)
                {
                    money.ShowParticles();
                }
                else
                {
                    money.HideParticles();
                }
            }

            // Same rule for hard packs, shown only on the hard tab.
            foreach (Transform item in _hardMoneyContainer.transform)
            {
                var money = item.GetComponent<MoneyShopItem>();

                if (_currentTab == (int) ShopTabNumbers.Hard && freeMoney && money.IsFree)
                {
                    money.ShowParticles();
                }
                else
                {
                    money.HideParticles();
                }
            }
        }

        /// <summary>
        /// The first block builds all shop lists once the Purchaser is ready and runs a single
        /// time. The rest updates the title tint and the deal timer every frame, and sends a
        /// refresh when one is due.
        /// </summary>
        private void Update()
        {
            bool debugPurchaserIsInitialized = _purchaser.IsInitialized();
            if (_isInitialized == false && _purchaser.IsInitialized())
            {
                _blocker.SetActiveFast(false);

                UnityEngine.Debug.Log("Hide blocker");
                // Exactly three deal slots, numbered 0 to 2. slotId is set before activation
                // because activating the clone runs its OnEnable, which reads that slot.
                for (int i = 0; i < 3; i++)
                {
                    TokenShopItem item = Instantiate(_tokenShopItemPrefab, _tokenShopContainer);
                    item.slotId = i;
                    item.gameObject.SetActive(true);
                    _tokenShopItems.Add(item);
                }

                UnityEngine.Debug.Log("Tokens");

                // Definitions whose id contains "test" are skipped. The best-offer index i counts
                // every definition, the skipped ones included.
                for (int i = 0; i < _definitions.PremiumPackDefs.Count; i++)
                {
                    if (_definitions.PremiumPackDefs[i].Id.Contains("test"))
                    {
                        continue;
                    }

                    PremiumShopItem item = Instantiate(_premiumItemPrefab, _premiumContainer);
                    item.gameObject.SetActive(true);
                    item.Def = _definitions.PremiumPackDefs[i];

                    if (i == 1)
                    {
                        item.SetAsBestOffer();
                    }
                }

                UnityEngine.Debug.Log("SoftMoney");
                // Free soft packs are left out of this list. Positions 4 and 2 of the full
                // definition list get the best-offer and popular tags.
                for (int i = 0; i < _definitions.SoftMoneyShopItemDefs.Count; i++)
                {
                    if (_definitions.SoftMoneyShopItemDefs[i].IsFree)
                    {
                        continue;
                    }

                    SoftMoneyShopItem item = Instantiate(_softMoneyItemPrefab, _softMoneyContainer);
                    item.gameObject.SetActive(true);
                    item.Def = _definitions.SoftMoneyShopItemDefs[i];

                    if (i == 4)
                    {
                        item.SetAsBestOffer();
                    }

                    if (i == 2)
                    {
                        item.SetAsPopular();
                    }
                }

                UnityEngine.Debug.Log("HardMoney");
                // Only bank entries priced in Premium money are listed. Because i counts all
                // entries, the tags go to entries 4 and 2 of BankCardsDefs when those entries are
                // premium.
                for (int i = 0; i < _definitions.BankCardsDefs.Count; i++)
                {
                    if (_definitions.BankCardsDefs[i].MoneyType != MoneyType.Premium)
                    {
                        continue;
                    }

                    MoneyShopItem item = Instantiate(_hardMoneyItemPrefab, _hardMoneyContainer);
                    item.gameObject.SetActive(true);
                    item.Def = _definitions.BankCardsDefs[i];
                    
                    if (i == 4)
                    {
                        item.SetAsBestOffer();
                    }

                    if (i == 2)
                    {
                        item.SetAsPopular();
                    }
                }

                UnityEngine.Debug.Log("Premium chests");

                // Index 0 uses the free chest prefab. Each definition is looked up by tag, and
                // UpdatePrice receives the same index.
                for (int i = 0; i < premiumChests.Length; i++)
                {
                    bool free = i == 0;

                    LootboxShopItem item = Instantiate(!free ? _lootboxItemPrefab : _freeLootboxItemPrefab,
                        _lootboxContainer);
                    item.gameObject.SetActive(true);
                    item.Def = _definitions.ChestDefs.First(d => d.Tag == premiumChests[i]);
                    item.UpdatePrice(i);
                }

                ShowTab(_currentTab);

                // The flag must be set before the call below, since UpdateFreeStuff returns early
                // while it is false. Once set, it also keeps this whole block from running again.
                _isInitialized = true;
                UpdateFreeStuff(FreeStuffModule.CooldownTypes.Chest);
            }

            if (_purchaser != null && _purchaser.IsInitialized())
            {
                _shopTitle.color = _purchaser.IsAnySubscriptionActive() ? Color.white : _noPremColor;
            }

            // Reuses the shared StringCache builder: setting Length to zero empties it, then the
            // localized label and the remaining time are appended and passed to the text component
            // directly.
            StringCache.builder.Length = 0;
            StringCache.builder.Append(_localizationData.Get("next_deal_timer"));
            StringCache.ConcatTime(_tokenShopModule.RemainingTime(_sharedTime.Now), _localizationData);
            _tokenShopTimer.SetText(StringCache.builder);

            // Checked every frame so the deals roll over while the panel stays open.
            if (_tokenShopModule.CanRefresh(_sharedTime.Now))
            {
                SharedLogicCommand.TokenShopModule.RefreshShop();
            }
        }

        private void OnDisable()
        {
            _moneyModule.OnOutOfMoney.Unsubscribe(OnOutOfMoney);
            _freeStuffModule.OnAdsStuffClaimed.Unsubscribe(UpdateFreeStuff);
        }

        /// <summary>
        /// Sends the player to the matching shop when a purchase falls short. Only the premium case
        /// sets CameFrom, which TokenShopItem.Buy reports to analytics. Other money types are
        /// ignored.
        /// </summary>
        private void OnOutOfMoney(string itemId, MoneyType moneyType, int shortage)
        {
            if (moneyType == MoneyType.Soft)
            {
                _dialogUtils.GoToSoftShop();
            }
            else if (moneyType == MoneyType.Premium)
            {
                _dialogUtils.GoToPremiumShop();
                CameFrom = "NotEnoughCrystals";
            }
        }

        /// <summary>
        /// Calls Buy on the first slot whose itemId matches. Later duplicates are not tried, and no
        /// match does nothing.
        /// </summary>
        private void RetryItemPurchase(string itemId)
        {
            for (int i = 0; i < _tokenShopItems.Count; i++)
            {
                if (_tokenShopItems[i].itemId == itemId)
                {
                    _tokenShopItems[i].Buy();
                    break;
                }
            }
        }

        /// <summary>
        /// Each Show method switches the tab before it stores _currentTab and then calls
        /// UpdateFreeStuff, which reads _currentTab to decide which particles play.
        /// </summary>
        public void ShowTokenShopScreen()
        {
            ShowTab(tabs[(int) ShopTabNumbers.Tokens]);
            _currentTab = (int) ShopTabNumbers.Tokens;
            // Marks the refreshed deals as seen, which clears the tokens tab notification in the
            // UpdateFreeStuff call below.
            SharedLogicCommand.TokenShopModule.SetSeen();

            UpdateFreeStuff(FreeStuffModule.CooldownTypes.Premium);
            
            // FARA-4338 deals 2 analytics event
            var open = _questModule.IsCareerStepUnlocked("step_8");
            // The visit is reported with the step_8 unlock flag and the total session count.
            GameStatistics.OnDailyDealsVisited(open, _gameStatisticsModule.GetTotalSessions());
        }

        public void ShowChestsScreen()
        {
            ShowTab(tabs[(int) ShopTabNumbers.Lootboxes]);
            _currentTab = (int) ShopTabNumbers.Lootboxes;
            UpdateFreeStuff(FreeStuffModule.CooldownTypes.Chest);
        }

        public void ShowSoftScreen()
        {
            ShowTab(tabs[(int) ShopTabNumbers.Soft]);
            _currentTab = (int) ShopTabNumbers.Soft;
            UpdateFreeStuff(FreeStuffModule.CooldownTypes.Soft);
        }

        public void ShowCrystalsScreen()
        {
            ShowTab(tabs[(int) ShopTabNumbers.Hard]);
            _currentTab = (int) ShopTabNumbers.Hard;
            UpdateFreeStuff(FreeStuffModule.CooldownTypes.Premium);
        }

        public void ShowPremiumScreen()
        {
            ShowTab(tabs[(int) ShopTabNumbers.Premium]);
            _currentTab = (int) ShopTabNumbers.Premium;
            UpdateFreeStuff(FreeStuffModule.CooldownTypes.Premium);
        }

        /// <summary>
        /// Removes the ad-claim handler again when the object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _freeStuffModule.OnAdsStuffClaimed.Unsubscribe(UpdateFreeStuff);
        }

        /// <summary>
        /// Static, so every shop instance shares it; TokenShopItem.Buy reads it as the analytics
        /// source. It keeps its last value until it is assigned again.
        /// </summary>
        public static string CameFrom = String.Empty;
    }
}
