/*
 * Drives the weapon selection screen: one ItemView per weapon definition, and an info panel for
 * the selected weapon with its stats, upgrade cost, equip and upgrade buttons, and an offer
 * banner. Selecting an item runs OnSelect, then OnWeaponChanged (which swaps the weapon effects on
 * the garage cars), then FullRedraw, which re-sets every item and calls UpdateButtons to refill
 * the panel. Events from the money, cars, weapons and upgrades modules are subscribed in OnEnable
 * and dropped in OnDisable, and each ends in FullRedraw. UpdateButtons and Update both read
 * _selectedItemView, and Upgrade and StartUpgrade read the upgrade definitions cached by the last
 * UpdateButtons call, so a selection must exist first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlteDex;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using S;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
  public partial class WeaponSelectScreen : MonoBehaviour
  {
    [SerializeField] private ItemView _itemViewPrefab;
    [SerializeField] private Transform _container;
    [SerializeField] private GridLayoutGroup _grid;
    [SerializeField] private RectTransform _scrollRectTransform;
    [SerializeField] private float wideScreenScrollXPos;
    [SerializeField] private Vector3 _res22Scale;
    [SerializeField] private Vector3 _gridSpacing22;
    [SerializeField] private GameObject _infoContainer;
    [SerializeField] private PackageOfferBanner _offerBanner;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _description;
    [SerializeField] private TextMeshProUGUI _damage;
    [SerializeField] private TextMeshProUGUI _range;
    [SerializeField] private TextMeshProUGUI _fireRate;
    [SerializeField] private TextMeshProUGUI _special;
    [SerializeField] private GameObject _specialGO;
    [SerializeField] private Image _specialIcon;
    [SerializeField] private TextMeshProUGUI _level;
    /// <summary>
    /// Takes three arguments: a label at size 18, a bold value at size 24 on the next line, and a
    /// unit suffix, which is empty where there is none.
    /// </summary>
    [SerializeField] private string _parameterFormat = "<size=18>{0}</size>\n<size=24><b>{1}</b></size>{2}";
    [SerializeField] private Tooltip[] _tooltips;
    [SerializeField] private Image[] _rarityImages;
    [SerializeField] private TextMeshProUGUI[] _rarityTexts;
    [SerializeField] private List<Button> _buttons;
    [SerializeField] private Button _equipButton;
    [SerializeField] private Button _equippedButton;
    [SerializeField] private Button _upgradeButton;
    [SerializeField] private TextMeshProUGUI _upgradeButtonText;
    [SerializeField] private TextMeshProUGUI _upgradeCost;
    [SerializeField] private GameObject _upgradeSlider;
    [SerializeField] private Image _upgradeSliderFill;
    [SerializeField] private GameObject _upgradeReanyAnim;
    [SerializeField] private TextMeshProUGUI _upgradeTime;
    [SerializeField] private UpgradeMarker _upgradeMarker;

    [Inject] private Gui _gui;
    [Inject] private LordaraLib.SharedLogic.Definitions _definitions;
    [Inject] private LocalizationData _localizationData;
    [Inject] private SpritesDatabase _spritesDatabase;
    [Inject] private SharedTime _sharedTime;
    [Inject] private Rarity _rarity;
    [Inject] private DialogUtils _dialogUtils;
    [Inject] private DesertWarsNotificationsManager _notificationsManager;
    [Inject] private MoneyModule _moneyModule;
    [Inject] private UpgradesModule _upgradesModule;
    [Inject] private CarsModule _carsModule;
    [Inject] private WeaponsModule _weaponsModule;
    [Inject] private OffersModule _offersModule;

    /// <summary>
    /// Weapon ids in this list get a numeric fire-rate line. Ids in _beams get a "beam" label
    /// instead, and ids in neither list log an error.
    /// </summary>
    private List<string> _firearms = new List<string> { "Vulcan", "Sniper", "ShotGun", "SoloGun", "Seeker", "PlasmaGun", "RailGun" };
    private List<string> _beams = new List<string> { "LaserImpulse", "LightningGun", "PlasmaBeam", "PlasmaBeamHeavy", "FlameRed" };

    /// <summary>
    /// Filled in the order of _definitions.WeaponDefs, and FullRedraw relies on this
    /// index-for-index match.
    /// </summary>
    private readonly List<ItemView> _items = new List<ItemView>();
    private readonly System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder();
    private Resolution res;
    /// <summary>
    /// RectTransform of the last selected item. SetupGrid uses it to scroll the single-row grid so
    /// that this item is in view.
    /// </summary>
    private RectTransform target;
    private ItemView _selectedItemView;
    /// <summary>
    /// Set by UpdateButtons. _upgradeDef is the installed upgrade, or the first one if none is
    /// installed; _nextUpgradeDef is the next upgrade, or the last once all are installed.
    /// </summary>
    private WeaponUpgradeDef _upgradeDef;
    private WeaponUpgradeDef _nextUpgradeDef;
    /// <summary>
    /// These lambdas are kept in fields so that the same delegate instances can be passed to
    /// Unsubscribe in OnDestroy.
    /// </summary>
    private Action<OfferDef, List<ChestsRewardDef>> _onBuyOffer;
    private Action<OfferState> _onAddedOffer;

    private void Awake()
    {
      // Fills the [Inject] fields. It has to run before _definitions and the other modules are
      // read below.
      ContainerHolder.Container.BuildUp(this);
      res = Screen.currentResolution;
      foreach (WeaponDef weaponDef in _definitions.WeaponDefs)
      {
        ItemView itemView = Instantiate(_itemViewPrefab, _container, false);
        itemView.Setup(_definitions.WeaponDefDict[weaponDef.Id]);
        itemView.OnSelect += OnSelect;
        _items.Add(itemView);
      }
      // The banner is set up once here, and again on locale changes, offer events and redraws.
      UpdateOffers();
    }

    private void SetupGrid()
    {
      // Example: 1920x1080 gives a ratio of about 1.78, so one row with scrolling enabled;
      // 1024x768 gives 1.33, so two rows with scrolling disabled.
      float ratio = (float) Screen.width / (float) Screen.height;
      bool twoRows = ratio < 1.45f;
      _grid.constraintCount = twoRows ? 2 : 1;
      _grid.CalculateLayoutInputVertical();
      RectTransform gridRect = _grid.GetComponent<RectTransform>();
      ScrollRect scrollRect = _scrollRectTransform.GetComponent<ScrollRect>();
      scrollRect.enabled = !twoRows;
      if (twoRows)
      {
        gridRect.anchorMin = new Vector2(0.5f, 0.5f);
        gridRect.anchorMax = new Vector2(0.5f, 0.5f);
        gridRect.pivot = new Vector2(0.5f, 0.5f);
        // In two-row mode the grid is moved out of the viewport and centred directly in the scroll
        // rect, which is not scrolling.
        gridRect.SetParent(_scrollRectTransform);
        gridRect.anchoredPosition = Vector2.zero;
        Vector2 sizeDelta = _scrollRectTransform.sizeDelta;
        // The height fits exactly two rows: the top padding, two cell heights and one row gap.
        sizeDelta.y = (float) (_grid.padding.top + (double) _grid.cellSize.y * 2.0 + _grid.spacing.y);
        _scrollRectTransform.sizeDelta = sizeDelta;
      }
      else
      {
        gridRect.anchorMin = new Vector2(0.0f, 1f);
        gridRect.anchorMax = new Vector2(0.0f, 1f);
        gridRect.pivot = new Vector2(0.0f, 1f);
        gridRect.SetParent(scrollRect.viewport);
        Vector2 sizeDelta = _scrollRectTransform.sizeDelta;
        // Ratios strictly between 1.85 and 2.0 use the serialized width. Ratios of 2.0 and above
        // also rescale the items and info panel and switch to the alternate grid spacing.
        if (ratio > 1.85 && ratio < 2.0)
        {
          sizeDelta.x = wideScreenScrollXPos;
        }
        else if (ratio >= 2.0)
        {
          sizeDelta.x = 2f;
          for (int index = 0; index < _items.Count; ++index)
            _items[index].transform.localScale = _res22Scale;
          _infoContainer.transform.localScale = _res22Scale;
          _grid.spacing = _gridSpacing22;
        }
        else
        {
          sizeDelta.x = 2f;
        }
        // In one-row mode the height fits a single row: the top padding plus one cell height.
        sizeDelta.y = (float) (_grid.padding.top + (double) _grid.cellSize.y);
        _scrollRectTransform.sizeDelta = sizeDelta;
        if (target == null)
        {
          gridRect.anchoredPosition = Vector2.zero;
        }
        else
        {
          int index = _items.IndexOf(target.GetComponent<ItemView>());
          float scrollRectXOffset = _scrollRectTransform.rect.width / 2f;
          // Example: a cell width of 200, spacing of 20, index 3 and a scroll rect 800 wide give
          // 600 + 60 - 400 = 260, so the grid is shifted to x = -260 and the item's left edge sits
          // at the scroll rect's centre.
          double itemXPos = (double) _grid.cellSize.x * index + (double) _grid.spacing.x * index - scrollRectXOffset;
          gridRect.anchoredPosition = new Vector2(-(float) itemXPos, 0.0f);
        }
      }
      // The scroll content is always reset to its origin after the grid is placed.
      scrollRect.content.anchoredPosition = Vector2.zero;
    }

    private void OnWeaponsUpgradeStarted(UpgradeInfo info)
    {
      // The flag is cleared when the started upgrade belongs to a different weapon than the
      // selected one.
      _selectedItemView.SetUpgradeInProgress(info.Def.ItemId == _selectedItemView.ItemId);
    }

    private void Start()
    {
      // These subscriptions live from Start to OnDestroy, unlike the module events in OnEnable,
      // which only last while the screen is enabled.
      _localizationData.OnChangeLocale += UpdateOffers;
      _offersModule.OnBuyOffer.Subscribe(_onBuyOffer = (x, y) => UpdateOffers());
      _offersModule.OnAddedOffer.Subscribe(_onAddedOffer = x => UpdateOffers());
      if (Tutorial.CurrentStep == TutorialStep.WeaponSelection)
      {              
        // During the weapon-selection tutorial step, the Tutorial component on the ShotGun item is
        // switched on, if that item exists.
        ItemView itemView = _items.FirstOrDefault(i => i.ItemId == "ShotGun");
        if (itemView != null)
          itemView.GetComponent<Tutorial>().enabled = true;
      }
    }

    private void OnDestroy()
    {
      _localizationData.OnChangeLocale -= UpdateOffers;
      _offersModule.OnBuyOffer.Unsubscribe(_onBuyOffer);
      _offersModule.OnAddedOffer.Unsubscribe(_onAddedOffer);
    }

    private void UnlockWeapon()
    {
      // Unlocking is priced with the TokenPrice of the next (or last) upgrade and compared against
      // the tokens held for this weapon.
      WeaponUpgradeDef upgrade = _weaponsModule.GetNextOrLastUpgrade(_selectedItemView.ItemId);
      if (_moneyModule.Tokens(_selectedItemView.ItemId) >= upgrade.TokenPrice)
      {
        SharedLogicCommand.WeaponsModule.UnlockWeapon(_selectedItemView.ItemId);
        // Records under a per-weapon key that the unlock for this item has been shown, then equips
        // the weapon straight away.
        PlayerPrefsExtended.SetBool("ITEM_UNLOCK_SHOWN_" + _selectedItemView.ItemId, true);
        Equip();
      }
      else
        ShowNotEnoughTokens();
    }

    private void OnWeaponUnlocked(string weaponId)
    {
      // An offer-screen notification is queued only when an offer exists for the newly unlocked
      // weapon. The screen is redrawn either way.
      if (_offersModule.HasOfferForItem(weaponId))
        _notificationsManager.AddNotification(new NotificationContainer()
        {
          ContentId = weaponId,
          Type = NotificationType.OfferScreen
        });
      FullRedraw();
    }

    public void Upgrade()
    {
      WeaponUpgradeDef upgrade = _weaponsModule.GetNextOrLastUpgrade(_selectedItemView.ItemId);
      // A locked weapon takes the unlock path. For an unlocked one, what happens depends on
      // whether any upgrade is already running.
      if (!_weaponsModule.IsWeaponUnlocked(_selectedItemView.ItemId))
      {
        UnlockWeapon();
      }
      else
      {
        if (_upgradesModule.CurrentUpgrade.HasValue)
        {
          // An upgrade is running. If it is for the weapon in _upgradeDef, the upgrade screen
          // opens. Otherwise the player sees a conflict dialog if they could afford this upgrade,
          // or the token hint if they could not.
          if (_definitions.WeaponDefDict.ContainsKey(_upgradesModule.CurrentUpgrade.Value.Def.ItemId) && _definitions.WeaponDefDict[_upgradesModule.CurrentUpgrade.Value.Def.ItemId].Id == _upgradeDef.ItemId)
            _gui.Show<UpgradeScreen>(GuiScreenType.Upgrade, false).ShowUpgrade(new UpgradeInfo(upgrade), _definitions.WeaponUpgradeDefs);
          else if (_moneyModule.Tokens(_selectedItemView.ItemId) >= upgrade.TokenPrice)
            _dialogUtils.ShowUpgradeConflict();
          else
            _dialogUtils.WhereToGetWeaponTokensHint();
        }
        else
          _gui.Show<UpgradeScreen>(GuiScreenType.Upgrade, false).ShowUpgrade(new UpgradeInfo(upgrade), _definitions.WeaponUpgradeDefs);
      }
    }

    public void StartUpgrade()
    {
      // Buys the upgrade cached by the last UpdateButtons call, so it follows whichever item was
      // selected then.
      SharedLogicCommand.UpgradesModule.BuyUpgrade(_nextUpgradeDef.Id);
    }

    private void OnWeaponsUpgradeFinished(UpgradeInfo info)
    {
      // Clears the in-progress flag on the item whose upgrade finished, which may not be the
      // selected one, then redraws everything.
      ItemView itemView = _items.FirstOrDefault(i => i.ItemId == info.Def.ItemId);
      if (itemView != null)
        itemView.SetUpgradeInProgress(false);
      FullRedraw();
    }
    
    private void FullRedraw()
    {
      List<WeaponDef> weaponDefs = _definitions.WeaponDefs;
      for (int index = 0; index < _items.Count; ++index)
        _items[index].Setup(_definitions.WeaponDefDict[weaponDefs[index].Id]);
      UpdateButtons();
      UpdateOffers();
    }

    private void OnEnable()
    {
      // Every subscription here has a matching Unsubscribe in OnDisable.
      _moneyModule.OnTokenChanged.Subscribe(FullRedraw);
      _carsModule.OnWeaponChanged.Subscribe(OnWeaponChanged);
      _weaponsModule.OnWeaponsChanged.Subscribe(FullRedraw);
      _weaponsModule.OnUnlockCompleted.Subscribe(OnWeaponUnlocked);
      _upgradesModule.OnUpgradeFinished.Subscribe(OnWeaponsUpgradeFinished);
      _upgradesModule.OnUpgradeStarted.Subscribe(OnWeaponsUpgradeStarted);
      // Asian locales allow a larger maximum font size for the description.
      _description.fontSizeMax = _localizationData.IsAsian ? 32f : 24f;
      // Without a garage car nothing is selected. Otherwise the screen opens on the main weapon of
      // the active car clone.
      if (SetupCarScreen.GarageCar == null)
        return;
      ItemView itemView = _items.FirstOrDefault(i => i.ItemId == _carsModule.ActiveCarClone.MainWeaponId);
      OnSelect(itemView);
    }

    private void OnDisable()
    {
      // If the player leaves with a weapon other than the current main one previewed, the cars are
      // switched back to the equipped weapon before the events are dropped.
      if (_selectedItemView != null && _selectedItemView.ItemId != _carsModule.CurrentMainWeapon.Id)
        OnWeaponChanged(_carsModule.CurrentMainWeapon.Id);
      _moneyModule.OnTokenChanged.Unsubscribe(FullRedraw);
      _carsModule.OnWeaponChanged.Unsubscribe(OnWeaponChanged);
      _weaponsModule.OnWeaponsChanged.Unsubscribe(FullRedraw);
      _weaponsModule.OnUnlockCompleted.Unsubscribe(OnWeaponUnlocked);
      _upgradesModule.OnUpgradeFinished.Unsubscribe(OnWeaponsUpgradeFinished);
      _upgradesModule.OnUpgradeStarted.Unsubscribe(OnWeaponsUpgradeStarted);
    }

    private void UpdateOffers()
    {
      // The banner is shown only while a WeaponsRestricted offer exists, and it displays the
      // current one.
      if (_offersModule.HasOffer(OfferType.WeaponsRestricted))
      {
        OfferState currentOffer = _offersModule.GetCurrentOffer(OfferType.WeaponsRestricted);
        _offerBanner.gameObject.SetActive(true);
        _offerBanner.SetOffer(currentOffer);
      }
      else
        _offerBanner.gameObject.SetActive(false);
    }

    private void OnSelect(ItemView itemView)
    {
      for (int index = 0; index < _items.Count; ++index)
        _items[index].Selected = _items[index] == itemView;
      _selectedItemView = itemView;
      OnWeaponChanged(_selectedItemView.ItemId);
      GarageCameraController.instance.SetWeaponSelectionCam(SetupCarScreen.GarageCar._weaponRight);
      // Stored so that SetupGrid can scroll to this item.
      target = itemView.GetComponent<RectTransform>();
    }

    public void OnSelect(string itemId, bool highlight = false)
    {
      ItemView itemView = _items.FirstOrDefault(i => i.ItemId == itemId);
      // Public entry point by id. The matching item is highlighted (or not) before the usual
      // selection runs.
      itemView.HighLight(highlight);
      OnSelect(itemView);
    }

    private void OnWeaponChanged(string weaponId)
    {
      WeaponDef defById = _weaponsModule.GetDefById(weaponId);
      // Both the garage car and the current car get the same WeaponDef on their first
      // weapon-effects controller, including inactive children.
      F3DFXController garageCarWeaponFx = SetupCarScreen.GarageCar.GetComponentInChildren<F3DFXController>(true);
      garageCarWeaponFx.WeaponDef = defById;
      F3DFXController currentCarWeaponFx = SetupCarScreen.CurrentCar.GetComponentInChildren<F3DFXController>(true);
      currentCarWeaponFx.WeaponDef = defById;

      int layer = LayerMask.NameToLayer("MenuBackgroundCar");

      // Every transform under the current car's weapon effects, active or not, is moved to the
      // MenuBackgroundCar layer.
      foreach (Transform child in currentCarWeaponFx.GetComponentsInChildren<Transform>(true))
        child.gameObject.layer = layer;
      FullRedraw();
    }

    private void UpdateButtons()
    {
      WeaponDef weaponDef = _definitions.WeaponDefDict[_selectedItemView.ItemId];
      _description.text = _localizationData.Get(weaponDef.Description);
      _name.text = _localizationData.Get(weaponDef.Name);
      // All listed button groups are hidden first. Equip or Equipped is then shown only for an
      // unlocked weapon, depending on whether it is equipped.
      for (int index = 0; index < _buttons.Count; ++index)
        _buttons[index].transform.parent.gameObject.SetActive(false);      
      if (_weaponsModule.IsWeaponUnlocked(_selectedItemView.ItemId))
      {
        _equippedButton.transform.parent.gameObject.SetActive(_selectedItemView.Equipped);
        _equipButton.transform.parent.gameObject.SetActive(!_selectedItemView.Equipped);
      }
      // The upgrade button stays visible until the last upgrade is installed.
      _upgradeButton.gameObject.SetActive(!_weaponsModule.IsLastUpgradeInstalled(_selectedItemView.ItemId));
      _upgradeDef = _weaponsModule.GetUpgrade(_selectedItemView.ItemId) ?? _weaponsModule.GetFirstUpgrade(_selectedItemView.ItemId);
      _nextUpgradeDef = _weaponsModule.GetNextOrLastUpgrade(_selectedItemView.ItemId);
      int tokens = _moneyModule.Tokens(_selectedItemView.ItemId);
      _upgradeCost.text = string.Format("{0}/{1}", tokens, _nextUpgradeDef.TokenPrice);
      // Example: 30 tokens against a price of 50 gives 0.6. With 60 tokens it clamps to 1, which
      // also turns on the ready animation below.
      float fill = Mathf.Clamp01((float) tokens / (float) _nextUpgradeDef.TokenPrice);
      _upgradeSliderFill.fillAmount = fill;
      _upgradeReanyAnim.SetActive(fill >= 1.0);
      _damage.text = Mathf.RoundToInt(_upgradeDef.UIDamage).ToString();
      // StringCache.builder is shared, so its length is reset before each parameter is built.
      StringCache.builder.Length = 0;
      StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("damage"), Mathf.RoundToInt(_upgradeDef.UIDamage), string.Empty);
      _damage.SetText(StringCache.builder);
      // Tooltip slots are fixed: 0 for damage, 1 for distance, 2 for fire rate, 3 for the special
      // parameter.
      _tooltips[0].SetupTooltip(Tooltip.TipType.DamageParameter);
      StringCache.builder.Length = 0;
      StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Distance"), _upgradeDef.MaxDistance, _localizationData.Get("meters_short"));
      _range.SetText(StringCache.builder);
      _tooltips[1].SetupTooltip(Tooltip.TipType.DistanceParameter);
      StringCache.builder.Length = 0;
      if (_firearms.Contains(_upgradeDef.ItemId))
      {
        // "G3" keeps three significant digits, so 0.12345 shows as 0.123.
        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("firerate"), _upgradeDef.UI_FireRate.ToString("G3"), _localizationData.Get("seconds_short"));
        _fireRate.SetText(StringCache.builder);
        _tooltips[2].SetupTooltip(Tooltip.TipType.FirerateParameter);
      }
      else if (_beams.Contains(_upgradeDef.ItemId))
      {
        StringCache.builder.Append(_localizationData.Get("beam"));
        _fireRate.SetText(StringCache.builder);
        _tooltips[2].SetupTooltip(Tooltip.TipType.FirerateBeamParameter);
      }
      else
        Debug.LogError("Can't set firerate for " + _upgradeDef.ItemId);
      StringCache.builder.Length = 0;
      _specialGO.SetActive(true);
      // Only SoloGun, RailGun, Seeker and FlameRed have a special parameter, each with its own
      // label, icon and tooltip. Every other weapon hides the special block.
      if (_upgradeDef.ItemId == "SoloGun" || _upgradeDef.ItemId == "RailGun")
      {
        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Impulse"), _upgradeDef.UI_Special.ToString("G3"), string.Empty);
        _special.SetText(StringCache.builder);
        _specialIcon.sprite = _spritesDatabase.GetSprite("icon_param_impulse");
        _tooltips[3].SetupTooltip(Tooltip.TipType.ImpulseParameter);
      }
      else if (_upgradeDef.ItemId == "Seeker")
      {
        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("blast_radius"), _upgradeDef.UI_Special.ToString("G3"), _localizationData.Get("meters_short"));
        _special.SetText(StringCache.builder);
        _specialIcon.sprite = _spritesDatabase.GetSprite("icon_param_burstradius");
        _tooltips[3].SetupTooltip(Tooltip.TipType.BlastRadiusParameter);
      }
      else if (_upgradeDef.ItemId == "FlameRed")
      {
        StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("burn_damage"), _upgradeDef.UI_Special.ToString("G3"), string.Empty);
        _special.SetText(StringCache.builder);
        _specialIcon.sprite = _spritesDatabase.GetSprite("icon_param_burndamage");
        _tooltips[3].SetupTooltip(Tooltip.TipType.BurnDamageParameter);
      }
      else
        _specialGO.SetActive(false);
      StringCache.builder.Length = 0;
      // Levels are shown counting from one, so Level 0 displays as "1".
      StringCache.builder.Append(_upgradeDef.Level + 1);
      _level.SetText(StringCache.builder);
      StringCache.builder.Length = 0;
      StringCache.builder.Append(!_weaponsModule.IsWeaponUnlocked(_selectedItemView.ItemId) ? _localizationData.Get("unlock") : _localizationData.Get("toUpgrade"));
      _upgradeButtonText.SetText(StringCache.builder);
      _rarity.ColorElements(weaponDef.Rarity, _rarityImages);
      _rarity.ColorElements(weaponDef.Rarity, _rarityTexts);
      UpgradeInfo? currentUpgrade = _upgradesModule.CurrentUpgrade;
      // The token slider and the upgrade timer are mutually exclusive: the timer shows only while
      // this weapon's own upgrade is running.
      _upgradeSlider.gameObject.SetActiveFast(!currentUpgrade.HasValue || currentUpgrade.Value.Def.ItemId != weaponDef.Id);
      _upgradeTime.gameObject.SetActiveFast(currentUpgrade.HasValue && currentUpgrade.Value.Def.ItemId == weaponDef.Id);
      // While this weapon is upgrading, the button text changes to the speed-up label.
      if (currentUpgrade.HasValue && currentUpgrade.Value.Def.ItemId == weaponDef.Id)
        _upgradeButtonText.text = _localizationData.Get("upgrade_speed_up");
      // The marker reflects two things: whether the weapon is ready to unlock, and whether there
      // are enough tokens for the next upgrade.
      _upgradeMarker.ShowMarker(_weaponsModule.IsReadyToUnlock(_selectedItemView.ItemId), tokens >= _nextUpgradeDef.TokenPrice);
    }

    public void Equip()
    {
      SharedLogicCommand.CarsModule.SetActiveWeapon(_selectedItemView.ItemId);
    }

    private void ShowNotEnoughTokens()
    {
      _dialogUtils.WhereToGetWeaponTokensHint();
    }

    private void Update()
    {
      UpgradeInfo? currentUpgrade = _upgradesModule.CurrentUpgrade;
      // Runs every frame and only acts while the running upgrade belongs to the selected weapon.
      if (currentUpgrade.HasValue && currentUpgrade.Value.Def.ItemId == _selectedItemView.ItemId)
      {
        TimeSpan timeSpan = _upgradesModule.RemainUpgradeTime(_sharedTime.Now);
        // Once the remaining time is negative, the button text reads completed and the timer text
        // is no longer refreshed.
        if (timeSpan.TotalSeconds < 0.0)
          _upgradeButtonText.text = _localizationData.Get("upgrade_completed");
        else
        {
          _stringBuilder.Length = 0;
          _stringBuilder.Append(StringCache.FormatTime(timeSpan, _localizationData));
          _upgradeTime.SetText(_stringBuilder);
        }
      }
    }
  }
}
