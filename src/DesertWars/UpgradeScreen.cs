/*
 * Shows one car or weapon upgrade and drives its buy, in-progress and completed states.
 * ShowUpgrade fills the icon, texts, token progress, price captions and four parameter rows from
 * the upgrade definition and the item's current stats, then resets the mode to buy. Update runs
 * every frame and switches the mode from the upgrades module's running upgrade, which sets the
 * timer, slider and visible buttons. Button handlers either send shared-logic commands or open
 * other screens. _currentUpgradeInfo is shared by every method, so ShowUpgrade must run before
 * Update or any button handler reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using JetBrains.Annotations;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class UpgradeScreen : MonoBehaviour
    {
        [SerializeField] private Image _itemIcon;
        [SerializeField] private TextMeshProUGUI _itemName;
        [SerializeField] private TextMeshProUGUI _itemDescription;
        [SerializeField] private TextMeshProUGUI _upgradeLevel;
        [SerializeField] private TextMeshProUGUI _upgradeDuration;
        [SerializeField] private TextMeshProUGUI _upgradeCostTokens;
        [SerializeField] private TextMeshProUGUI _speedUpPrice;
        [SerializeField] private TextMeshProUGUI _upgradeCaption;
        [SerializeField] private TextMeshProUGUI _upgradeButtonTxt;
        [SerializeField] private GameObject _tokensHintTxt;
        [SerializeField] private Image _upgradeSlider;
        [SerializeField] private GameObject _readyToUnlock;
        [SerializeField] private GameObject _upgradeButton;
        [SerializeField] private GameObject _speedUpButton;
        [SerializeField] private GameObject _completeButton;
        [SerializeField] private GameObject _buyTokensButton;
        [SerializeField] private GameObject _upgradeTimerBlock;
        [SerializeField] private GameObject _partsBlock;
        [SerializeField] private Image _upgradeSliderAnim;
        /// <summary>
        /// Distance in anchored-position units that the striped slider image moves right each frame
        /// in Update, whatever the current mode.
        /// </summary>
        [SerializeField] private float _animSpeed;
        /// <summary>
        /// Wrap point for the slider animation: once x reaches this value it is pulled back by the
        /// same amount. With speed 2 and distance 100, x goes 98, 100, then 0, giving a seamless
        /// loop.
        /// </summary>
        [SerializeField] private float _resetDistance;
        /// <summary>
        /// The two rarity arrays are tinted as a whole, while the three parameter arrays are
        /// indexed 0 to 3 by ShowUpgrade, so they need at least four entries.
        /// </summary>
        [SerializeField] private Image[] _rarityImages;
        [SerializeField] private TextMeshProUGUI[] _rarityTexts;
        [SerializeField] private TextMeshProUGUI[] _paramsTxts;
        [SerializeField] private Image[] _paramsIcons;
        [SerializeField] private Tooltip[] _tooltips;
        /// <summary>
        /// Placeholders: {0} is the localized label, {1} the value and {2} a unit suffix such as
        /// "%" or a short meters word.
        /// </summary>
        [SerializeField] private string _parameterFormat = "<size=18>{0}</size>\n<size=24><b>{1}</b></size>{2}";
        /// <summary>
        /// Same layout as _parameterFormat plus {3}, the gain from this upgrade, shown tinted after
        /// the value, as in value 100 with "+20".
        /// </summary>
        [SerializeField] private string _parameterFormatUpgrade = "<size=18>{0}</size>\n<size=24><b>{1}</b></size>{2} <color=#48D2F9FF>+{3}</color>";
        [SerializeField] private TextMeshProUGUI _perkDescription;
        [SerializeField] private Image _abilityIcon;
        [SerializeField] private GameObject _perkBlocker;

        [Inject] private Gui _gui;
        [Inject] private LordaraLib.SharedLogic.Definitions _definitions;
        [Inject] private LocalizationData _localizationData;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private SharedTime _sharedTime;
        [Inject] private Rarity _rarity;
        [Inject] private DialogUtils _dialogUtils;
        [Inject] private MoneyModule _moneyModule;
        [Inject] private UpgradesModule _upgradesModule;
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;
        [Inject] private GameStatisticsModule _gameStatisticsModule;

        /// <summary>
        /// Weapon ids in this list get a numeric fire-rate row in seconds. Ids in _beams get a
        /// plain "beam" text instead. Any other id logs an error and leaves the third row as it
        /// was.
        /// </summary>
        private List<string> _firearms = new List<string> { "Vulcan", "Sniper", "ShotGun", "SoloGun", "Seeker", "PlasmaGun", "RailGun" };
        private List<string> _beams = new List<string> { "LaserImpulse", "LightningGun", "PlasmaBeam", "PlasmaBeamHeavy", "FlameRed" };

        private UpgradeInfo _currentUpgradeInfo;
        /// <summary>
        /// ShowUpgrade sets UpgradeBuy, Update sets UpgradeInProgress, and ShowUpgradeCompleted
        /// sets UpgradeCompleted. Update reads it every frame to choose the visible buttons and
        /// blocks.
        /// </summary>
        private UpgradeMode _upgradeMode;

        private void Awake()
        {
            // Fills the [Inject] fields. Awake runs before OnEnable, so the modules are ready when
            // the subscriptions are made.
            ContainerHolder.Container.BuildUp(this);
            // Passing true includes inactive children, so buttons hidden at startup also play the
            // click sound. Listeners are added once per object lifetime.
            foreach (var btn in GetComponentsInChildren<Button>(true))
            {
                btn.onClick.AddListener(() => MasterAudio.PlaySound("UiClick"));
            }
        }

        private void OnEnable()
        {
            // Each subscription is undone in OnDisable, so a closed screen stops reacting to
            // module events.
            _upgradesModule.OnUpgradeConflict.Subscribe(OnUpgradeConflict);
            _moneyModule.OnOutOfMoney.Subscribe(OnOutOfMoney);
            // Any token change rebuilds the whole screen through the parameterless ShowUpgrade,
            // which refreshes the counts, the fill and the hint.
            _moneyModule.OnTokenChanged.Subscribe(ShowUpgrade);
        }

        private void OnDisable()
        {
            _upgradesModule.OnUpgradeConflict.Unsubscribe(OnUpgradeConflict);
            _moneyModule.OnOutOfMoney.Unsubscribe(OnOutOfMoney);
            _moneyModule.OnTokenChanged.Unsubscribe(ShowUpgrade);
        }

        /// <summary>
        /// Closes on any conflict, without comparing the conflicting upgrade with the one shown.
        /// </summary>
        private void OnUpgradeConflict([NotNull] UpgradeInfo upgradeInfo)
        {
            Close();
        }

        public void ShowTokenShop()
        {
            var screen = _gui.Show<TokenPacksScreen>(GuiScreenType.TokenPacksScreen, false);
            // Narrows the token shop to packs for the item of the upgrade now on screen.
            screen.ShowPacksForItemId(_currentUpgradeInfo.Def.ItemId);
        }

        /// <summary>
        /// Picks the definition list that matches the upgrade type, so the previous-level lookup in
        /// the generic overload searches the right list.
        /// </summary>
        private void ShowUpgrade()
        {
            if (_currentUpgradeInfo.Def.UpgradeType == UpgradeType.Car)
            {
                ShowUpgrade(_currentUpgradeInfo, _definitions.CarUpgradeDefs);
            }
            else
            {
                ShowUpgrade(_currentUpgradeInfo, _definitions.WeaponUpgradeDefs);
            }
        }

        public void ShowUpgrade<T>(UpgradeInfo upgradeInfo, List<T> upgrades) where T : UpgradeDef
        {
            // Every rebuild starts in buy mode. The Update call at the end moves it to in-progress
            // or completed if the module reports this upgrade as running.
            _upgradeMode = UpgradeMode.UpgradeBuy;

            _currentUpgradeInfo = upgradeInfo;

            _completeButton.SetActive(false);

            _itemIcon.sprite = UpgradeUtils.GetItemIcon(upgradeInfo.Def, _spritesDatabase, _definitions);

            // StringCache.builder is one shared builder. Setting Length to 0 clears it before each
            // reuse, and each SetText takes its current contents.
            StringCache.builder.Length = 0;
            StringCache.builder.Append(UpgradeUtils.GetItemName(upgradeInfo.Def, _localizationData, _definitions));
            _itemName.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            StringCache.builder.Append(UpgradeUtils.GetItemDescription(upgradeInfo.Def, _localizationData, _definitions));
            _itemDescription.SetText(StringCache.builder);

            // Preliminary visibility only; the type switch below and every Update overwrite it.
            _buyTokensButton.SetActiveFast(upgradeInfo.Def.UpgradeType == UpgradeType.Car);

            var upgradeDuration = TimeSpan.FromSeconds(upgradeInfo.Def.Duration);
            _upgradeDuration.SetText(StringCache.FormatTime(upgradeDuration, _localizationData));

            int tokenPrice = upgradeInfo.Def.TokenPrice;
            _upgradeButton.SetActive(tokenPrice > 0);
            StringCache.builder.Length = 0;
            // Shows owned tokens against the required count, as in 7/20.
            StringCache.builder.ConcatFormat("<color=#48D2F9FF><b>{0}</b></color>/{1}", _moneyModule.Tokens(upgradeInfo.Def.ItemId), tokenPrice);
            _upgradeCostTokens.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            // The speed-up price depends on the current shared time, so it is recomputed on each
            // rebuild.
            StringCache.builder.ConcatFormat("{0} <sprite name=money_hard> {1}", _localizationData.Get("upgrade_speed_up"), _upgradesModule.GetPriceForReducingByMoney(_sharedTime.Now));
            _speedUpPrice.SetText(StringCache.builder);

            // Looks for the definition of the same item one level lower. For a level 3 upgrade it
            // searches for level 2. A null result means this is the first level, so the caption
            // reads "unlock" instead of a soft-currency price.
            var currentLevel = upgrades.FirstOrDefault(x => x.ItemId == upgradeInfo.Def.ItemId && x.Level == upgradeInfo.Def.Level - 1);
            StringCache.builder.Length = 0;
            if (currentLevel == null)
            {
                StringCache.builder.Append(_localizationData.Get("unlock"));
            }
            else
            {
                StringCache.builder.ConcatFormat("{0} <sprite name=money_soft> {1}", _localizationData.Get("toUpgrade"), upgradeInfo.Def.IngamePrice);
            }

            _upgradeCaption.SetText(StringCache.builder);
            // The caption and the button show the same text. Update later replaces the caption
            // while an upgrade runs.
            _upgradeButtonTxt.SetText(StringCache.builder);

            // The tokens hint appears when unlocking or when the player owns fewer tokens than the
            // price.
            _tokensHintTxt.SetActiveFast(currentLevel == null || _moneyModule.Tokens(upgradeInfo.Def.ItemId) < upgradeInfo.Def.TokenPrice);

            // The token ratio is clamped to 0–1. With 7 of 20 tokens the fill is 0.35. With 25 of
            // 20 it clamps to 1, which also shows the ready-to-unlock marker.
            float fill = Mathf.Clamp01((float)_moneyModule.Tokens(upgradeInfo.Def.ItemId) / (float)upgradeInfo.Def.TokenPrice);
            _upgradeSlider.fillAmount = fill;
            _readyToUnlock.SetActive(fill >= 1f);

            switch (upgradeInfo.Def.UpgradeType)
            {
                case UpgradeType.Car:
                {
                    _buyTokensButton.SetActiveFast(currentLevel == null);
                    var carUpgradeDef = upgradeInfo.Def as CarUpgradeDef;

                    StringCache.builder.Length = 0;
                    // Displayed level is the previous level plus one, or 1 when there is none. A
                    // previous level of 2 shows 3.
                    StringCache.builder.Append(currentLevel == null ? 1 : currentLevel.Level + 1);
                    _upgradeLevel.SetText(StringCache.builder);

                    // Baseline stats come from the car's current upgrade or, failing that, its
                    // first upgrade. The target definition is compared against this baseline.
                    var defaultCarForItemId = _carsModule.GetUpgrade(upgradeInfo.Def.ItemId) ?? _carsModule.GetFirstUpgrade(upgradeInfo.Def.ItemId);

                    // Gain this upgrade adds, for example 120 − 100 = 20 hit points, or 0 when
                    // there is no baseline. Rows show the "+gain" format only when the gain is
                    // positive.
                    var defDurability = defaultCarForItemId == null ? 0 : carUpgradeDef.HitPoints - defaultCarForItemId.HitPoints;
                    var defRam = defaultCarForItemId == null ? 0 : carUpgradeDef.UI_Weight - defaultCarForItemId.UI_Weight;

                    _rarity.ColorElements(_definitions.CarDefDict[upgradeInfo.Def.ItemId].Rarity, _rarityImages);
                    _rarity.ColorElements(_definitions.CarDefDict[upgradeInfo.Def.ItemId].Rarity, _rarityTexts);

                    StringCache.builder.Length = 0;
                    if (defDurability > 0)
                    {
                        StringCache.builder.ConcatFormat(_parameterFormatUpgrade, _localizationData.Get("Durability"), defaultCarForItemId.HitPoints, string.Empty, defDurability);
                    }
                    else
                    {
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Durability"), defaultCarForItemId.HitPoints, string.Empty);
                    }

                    _paramsTxts[0].SetText(StringCache.builder);
                    _paramsIcons[0].sprite = _spritesDatabase.GetSprite("Shield-Icon");
                    _tooltips[0].SetupTooltip(Tooltip.TipType.DurabilityParameter);

                    StringCache.builder.Length = 0;
                    // Speed and mobility come straight from the target definition and never show a
                    // gain. Mobility gets a "%" suffix.
                    StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Speed"), carUpgradeDef.Speed, string.Empty);
                    _paramsTxts[1].SetText(StringCache.builder);
                    _paramsIcons[1].sprite = _spritesDatabase.GetSprite("Speed-Icon");
                    _tooltips[1].SetupTooltip(Tooltip.TipType.SpeedParameter);

                    StringCache.builder.Length = 0;
                    if (defRam > 0)
                    {
                        StringCache.builder.ConcatFormat(_parameterFormatUpgrade, _localizationData.Get("RamDamage"), defaultCarForItemId.UI_Weight, string.Empty, defRam);
                    }
                    else
                    {
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("RamDamage"), defaultCarForItemId.UI_Weight, string.Empty);
                    }

                    _paramsTxts[2].SetText(StringCache.builder);
                    _paramsIcons[2].sprite = _spritesDatabase.GetSprite("icon_param_ram");
                    _tooltips[2].SetupTooltip(Tooltip.TipType.RamDamageParameter);

                    StringCache.builder.Length = 0;
                    StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Mobility"), carUpgradeDef.UI_MobilityRating, "%");
                    _paramsTxts[3].SetText(StringCache.builder);
                    _paramsIcons[3].sprite = _spritesDatabase.GetSprite("icon_param_mobility");
                    _tooltips[3].SetupTooltip(Tooltip.TipType.MobilityParameter);

                    UpgradeUtils.GetPerkDescription(upgradeInfo.Def, _localizationData, _definitions);

                    _perkDescription.SetText(StringCache.builder);

                    // The ability sprite name is built from the lower-cased item id after the
                    // "ui_ability_" prefix.
                    _abilityIcon.sprite = _spritesDatabase.GetSprite($"ui_ability_{carUpgradeDef.ItemId.ToLower()}");

                    // The perk blocker is hidden for cars and shown for weapons in the branch
                    // below.
                    _perkBlocker.SetActive(false);
                }
                    break;
                case UpgradeType.Weapon:
                {
                    _buyTokensButton.SetActiveFast(false);
                    var weaponUpgradeDef = upgradeInfo.Def as WeaponUpgradeDef;

                    StringCache.builder.Length = 0;
                    StringCache.builder.Append(currentLevel == null ? 1 : currentLevel.Level + 1);
                    _upgradeLevel.SetText(StringCache.builder);

                    // The damage gain is measured against the module's next-or-last upgrade rather
                    // than upgradeInfo.Def. Baseline and delta are rounded separately: 40 and 45.6
                    // give 40 and "+6".
                    var nextUpgrade = _weaponsModule.GetNextOrLastUpgrade(upgradeInfo.Def.ItemId);
                    var defaultWeaponForItemId = _weaponsModule.GetUpgrade(upgradeInfo.Def.ItemId) ?? _weaponsModule.GetFirstUpgrade(upgradeInfo.Def.ItemId);

                    var delta = defaultWeaponForItemId == null ? 0 : nextUpgrade.UIDamage - defaultWeaponForItemId.UIDamage;
                    _rarity.ColorElements(_definitions.WeaponDefDict[upgradeInfo.Def.ItemId].Rarity, _rarityImages);
                    _rarity.ColorElements(_definitions.WeaponDefDict[upgradeInfo.Def.ItemId].Rarity, _rarityTexts);

                    StringCache.builder.Length = 0;
                    if (delta > 0)
                    {
                        StringCache.builder.ConcatFormat(_parameterFormatUpgrade, _localizationData.Get("damage"), Mathf.RoundToInt(defaultWeaponForItemId.UIDamage), string.Empty, Mathf.RoundToInt(delta));
                    }
                    else
                    {
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("damage"), Mathf.RoundToInt(defaultWeaponForItemId.UIDamage), string.Empty);
                    }

                    _paramsTxts[0].SetText(StringCache.builder);
                    _paramsIcons[0].sprite = _spritesDatabase.GetSprite("icon_param_dps");
                    _tooltips[0].SetupTooltip(Tooltip.TipType.DamageParameter);

                    StringCache.builder.Length = 0;
                    StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Distance"), defaultWeaponForItemId.MaxDistance, _localizationData.Get("meters_short"));
                    _paramsTxts[1].SetText(StringCache.builder);
                    _paramsIcons[1].sprite = _spritesDatabase.GetSprite("icon_param_distance");
                    _tooltips[1].SetupTooltip(Tooltip.TipType.DistanceParameter);

                    StringCache.builder.Length = 0;
                    if (_firearms.Contains(weaponUpgradeDef.ItemId))
                    {
                        // "G3" keeps three significant digits, so 0.8333 shows as 0.833.
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("firerate"), defaultWeaponForItemId.UI_FireRate.ToString("G3"), _localizationData.Get("seconds_short"));
                        _paramsTxts[2].SetText(StringCache.builder);
                        _paramsIcons[2].sprite = _spritesDatabase.GetSprite("icon_param_firerate");
                        _tooltips[2].SetupTooltip(Tooltip.TipType.FirerateParameter);
                    }
                    else if (_beams.Contains(weaponUpgradeDef.ItemId))
                    {
                        StringCache.builder.Append(_localizationData.Get("beam"));
                        _paramsTxts[2].SetText(StringCache.builder);
                        _paramsIcons[2].sprite = _spritesDatabase.GetSprite("icon_param_firerate");
                        _tooltips[2].SetupTooltip(Tooltip.TipType.FirerateBeamParameter);
                    }
                    else
                    {
                        Debug.LogError("Can't set firerate for " + weaponUpgradeDef.ItemId);
                    }

                    StringCache.builder.Length = 0;

                    // The fourth row is re-enabled first because an earlier weapon may have hidden
                    // it. The icon's parent is toggled, so the icon sits inside its own container.
                    _paramsTxts[3].transform.gameObject.SetActive(true);
                    _paramsIcons[3].transform.parent.gameObject.SetActive(true);

                    // UI_Special means something different per item: impulse for these two guns,
                    // blast radius for Seeker and burn damage for FlameRed. Other weapons hide the
                    // fourth row.
                    if (weaponUpgradeDef.ItemId == "SoloGun" || weaponUpgradeDef.ItemId == "RailGun")
                    {
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Impulse"), defaultWeaponForItemId.UI_Special.ToString("G3"), string.Empty);
                        _paramsTxts[3].SetText(StringCache.builder);
                        _paramsIcons[3].sprite = _spritesDatabase.GetSprite("icon_param_impulse");
                        _tooltips[3].SetupTooltip(Tooltip.TipType.ImpulseParameter);
                    }
                    else if (weaponUpgradeDef.ItemId == "Seeker")
                    {
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("blast_radius"), defaultWeaponForItemId.UI_Special.ToString("G3"), _localizationData.Get("meters_short"));
                        _paramsTxts[3].SetText(StringCache.builder);
                        _paramsIcons[3].sprite = _spritesDatabase.GetSprite("icon_param_burstradius");
                        _tooltips[3].SetupTooltip(Tooltip.TipType.BlastRadiusParameter);
                    }
                    else if (weaponUpgradeDef.ItemId == "FlameRed")
                    {
                        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("burn_damage"), defaultWeaponForItemId.UI_Special.ToString("G3"), string.Empty);
                        _paramsTxts[3].SetText(StringCache.builder);
                        _paramsIcons[3].sprite = _spritesDatabase.GetSprite("icon_param_burndamage");
                        _tooltips[3].SetupTooltip(Tooltip.TipType.BurnDamageParameter);
                    }
                    else
                    {
                        _paramsTxts[3].transform.gameObject.SetActive(false);
                        _paramsIcons[3].transform.parent.gameObject.SetActive(false);
                    }

                    _perkBlocker.SetActive(true);
                }
                    break;
                default:
                    // Only the car and weapon types are handled; any other type throws.
                    throw new ArgumentOutOfRangeException();
            }

            // Runs Update right away so the mode, timer and buttons are correct in the same frame
            // as the rebuild.
            Update();
        }

        private void Update()
        {
            // Acts only when the running upgrade has the same definition id as the one shown.
            // Otherwise the mode stays at whatever ShowUpgrade or an earlier frame set.
            var currentUpgrade = _upgradesModule.CurrentUpgrade;
            if (currentUpgrade != null && currentUpgrade.Value.Def.Id == _currentUpgradeInfo.Def.Id)
            {
                var remainTime = _upgradesModule.RemainUpgradeTime(_sharedTime.Now);
                // A negative remaining time means the upgrade has finished. The timer shows zero,
                // and the switch to completed happens once because of the mode check.
                if (remainTime.TotalSeconds < 0.0)
                {
                    _upgradeDuration.SetText(StringCache.FormatTime(TimeSpan.FromSeconds(0), _localizationData));
                    if (_upgradeMode != UpgradeMode.UpgradeCompleted)
                    {
                        ShowUpgradeCompleted();
                    }
                }
                else
                {
                    _upgradeDuration.SetText(StringCache.FormatTime(_upgradesModule.RemainUpgradeTime(_sharedTime.Now), _localizationData));
                    _upgradeMode = UpgradeMode.UpgradeInProgress;
                    StringCache.builder.Length = 0;
                    StringCache.builder.Append(_localizationData.Get("upgrade_caption"));
                    _upgradeCaption.SetText(StringCache.builder);
                    // Fill is the elapsed fraction, with remaining seconds truncated to whole
                    // seconds. For a 600 s duration with 150.7 s left: 1 − 150/600 = 0.75.
                    _upgradeSlider.fillAmount = 1f - ((int)remainTime.TotalSeconds * 1f) / currentUpgrade.Value.Def.Duration;
                }
            }

            // Button visibility follows the mode. The type-specific block further down refines the
            // upgrade and buy-tokens buttons.
            _completeButton.SetActiveFast(_upgradeMode == UpgradeMode.UpgradeCompleted);
            _speedUpButton.SetActiveFast(_upgradeMode == UpgradeMode.UpgradeInProgress);
            _upgradeButton.SetActiveFast(_upgradeMode == UpgradeMode.UpgradeBuy);

            _upgradeTimerBlock.SetActive(_upgradeMode == UpgradeMode.UpgradeInProgress);
            _partsBlock.SetActive(_upgradeMode != UpgradeMode.UpgradeInProgress);

            // The animated stripe is visible only while an upgrade runs, but its position keeps
            // advancing every frame.
            _upgradeSliderAnim.enabled = _upgradeMode == UpgradeMode.UpgradeInProgress;
            var rect = _upgradeSliderAnim.GetComponent<RectTransform>();
            rect.anchoredPosition += _animSpeed * Vector2.right;
            if (rect.anchoredPosition.x >= _resetDistance)
            {
                rect.anchoredPosition -= _resetDistance * Vector2.right;
            }

            // For cars the upgrade button needs enough tokens, and the buy-tokens button appears
            // only when tokens are short and the item is not "Delorean". With 7 of 20 tokens, only
            // buy-tokens shows in buy mode.
            if (_currentUpgradeInfo.Def.UpgradeType == UpgradeType.Car)
            {
                _upgradeButton.SetActiveFast(_upgradeMode == UpgradeMode.UpgradeBuy && _moneyModule.Tokens(_currentUpgradeInfo.Def.ItemId) >= _currentUpgradeInfo.Def.TokenPrice);
                _buyTokensButton.SetActiveFast(_upgradeMode == UpgradeMode.UpgradeBuy && (_currentUpgradeInfo.Def.ItemId != "Delorean") && _moneyModule.Tokens(_currentUpgradeInfo.Def.ItemId) < _currentUpgradeInfo.Def.TokenPrice);
            }
            else
            {
                // For weapons the upgrade button always shows in buy mode. A token shortage is
                // handled in StartUpgrade instead.
                if (_upgradeMode == UpgradeMode.UpgradeBuy)
                {
                    _upgradeButton.SetActiveFast(true);
                }

                _buyTokensButton.SetActiveFast(false);
            }
        }

        /// <summary>
        /// Only changes the mode. The next Update turns on the complete button and hides the
        /// speed-up button and the timer.
        /// </summary>
        public void ShowUpgradeCompleted()
        {
            _upgradeMode = UpgradeMode.UpgradeCompleted;
        }

        public void StartUpgrade()
        {
            // Cars send the buy command without checking tokens here, because Update shows their
            // button only when tokens suffice. Weapons check tokens first; if short, the screen
            // closes and a hint on where to get weapon tokens opens.
            switch (_currentUpgradeInfo.Def.UpgradeType)
            {
                case UpgradeType.Car:
                    SharedLogicCommand.UpgradesModule.BuyUpgrade(_currentUpgradeInfo.Def.Id);
                    break;
                case UpgradeType.Weapon:
                    if (_moneyModule.Tokens(_currentUpgradeInfo.Def.ItemId) >= _currentUpgradeInfo.Def.TokenPrice)
                    {
                        SharedLogicCommand.UpgradesModule.BuyUpgrade(_currentUpgradeInfo.Def.Id);
                    }
                    else
                    {
                        _gui.Close(gameObject);
                        _dialogUtils.WhereToGetWeaponTokensHint();
                    }
                    
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void SpeedUpUpgrade()
        {
            // Car or weapon is decided by whether the definition id is in the car upgrade
            // dictionary; the result is only used as the category name for statistics.
            var isCar = _definitions.CarUpgradeDefDict.ContainsKey(_currentUpgradeInfo.Def.Id);
            // Statistics are recorded before the command is sent, with the speed-up price at the
            // current shared time.
            GameStatistics.OnSpeedupUpgrade(isCar ? "Car" : "Weapon", _currentUpgradeInfo.Def.Id, _currentUpgradeInfo.Def.Level, _upgradesModule.GetPriceForReducingByMoney(_sharedTime.Now), _gameStatisticsModule.GetTotalSessions());
            SharedLogicCommand.UpgradesModule.SpeedUpUpgrade();
            // The screen closes right after sending the speed-up command, so it never shows the
            // completed state from this path.
            Close();
        }

        private void OnOutOfMoney(string itemId, MoneyType moneyType, int shortage)
        {
            // Soft shortages open the soft shop and premium shortages open the premium shop. Other
            // money types are ignored. The static CameFrom tag is set after the shop opens.
            if (moneyType == MoneyType.Soft)
            {
                _dialogUtils.GoToSoftShop();
                PremiumShopScreen.CameFrom = "NotEnoughCredits";
            }
            else if (moneyType == MoneyType.Premium)
            {
                _dialogUtils.GoToPremiumShop();
                PremiumShopScreen.CameFrom = "NotEnoughCrystals";
            }
        }

        public void Close()
        {
            _gui.Close(gameObject);
        }
    }
}
