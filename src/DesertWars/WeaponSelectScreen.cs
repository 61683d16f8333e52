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

    private List<string> _firearms = new List<string> { "Vulcan", "Sniper", "ShotGun", "SoloGun", "Seeker", "PlasmaGun", "RailGun" };
    private List<string> _beams = new List<string> { "LaserImpulse", "LightningGun", "PlasmaBeam", "PlasmaBeamHeavy", "FlameRed" };

    private readonly List<ItemView> _items = new List<ItemView>();
    private readonly System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder();
    private Resolution res;
    private RectTransform target;
    private ItemView _selectedItemView;
    private WeaponUpgradeDef _upgradeDef;
    private WeaponUpgradeDef _nextUpgradeDef;
    private Action<OfferDef, List<ChestsRewardDef>> _onBuyOffer;
    private Action<OfferState> _onAddedOffer;

    private void Awake()
    {
      ContainerHolder.Container.BuildUp(this);
      this.res = Screen.currentResolution;
      foreach (WeaponDef weaponDef in this._definitions.WeaponDefs)
      {
        ItemView itemView = Instantiate(this._itemViewPrefab, this._container, false);
        itemView.Setup(this._definitions.WeaponDefDict[weaponDef.Id]);
        itemView.OnSelect += this.OnSelect;
        this._items.Add(itemView);
      }
      this.UpdateOffers();
    }

    private void SetupGrid()
    {
      // Width over height decides the layout: below 1.45 the weapons sit in two fixed rows,
      // otherwise in one scrolling row; e.g. 1920x1080 gives about 1.78, which means one row.
      float ratio = (float) Screen.width / (float) Screen.height;
      bool twoRows = ratio < 1.45f;
      this._grid.constraintCount = twoRows ? 2 : 1;
      this._grid.CalculateLayoutInputVertical();
      RectTransform gridRect = this._grid.GetComponent<RectTransform>();
      ScrollRect scrollRect = this._scrollRectTransform.GetComponent<ScrollRect>();
      scrollRect.enabled = !twoRows;
      if (twoRows)
      {
        gridRect.anchorMin = new Vector2(0.5f, 0.5f);
        gridRect.anchorMax = new Vector2(0.5f, 0.5f);
        gridRect.pivot = new Vector2(0.5f, 0.5f);
        gridRect.SetParent(this._scrollRectTransform);
        gridRect.anchoredPosition = Vector2.zero;
        Vector2 sizeDelta = this._scrollRectTransform.sizeDelta;
        // Fits the frame to exactly two rows: top padding plus two cell heights plus one row gap;
        // e.g. padding 10, cell 200 and gap 20 give 430.
        sizeDelta.y = (float) (this._grid.padding.top + (double) this._grid.cellSize.y * 2.0 + this._grid.spacing.y);
        this._scrollRectTransform.sizeDelta = sizeDelta;
      }
      else
      {
        gridRect.anchorMin = new Vector2(0.0f, 1f);
        gridRect.anchorMax = new Vector2(0.0f, 1f);
        gridRect.pivot = new Vector2(0.0f, 1f);
        gridRect.SetParent(scrollRect.viewport);
        Vector2 sizeDelta = this._scrollRectTransform.sizeDelta;
        if (ratio > 1.85 && ratio < 2.0)
        {
          sizeDelta.x = this.wideScreenScrollXPos;
        }
        else if (ratio >= 2.0)
        {
          sizeDelta.x = 2f;
          for (int index = 0; index < this._items.Count; ++index)
            this._items[index].transform.localScale = this._res22Scale;
          this._infoContainer.transform.localScale = this._res22Scale;
          this._grid.spacing = this._gridSpacing22;
        }
        else
        {
          sizeDelta.x = 2f;
        }
        // One row needs only the top padding plus one cell height.
        sizeDelta.y = (float) (this._grid.padding.top + (double) this._grid.cellSize.y);
        this._scrollRectTransform.sizeDelta = sizeDelta;
        if (this.target == null)
        {
          gridRect.anchoredPosition = Vector2.zero;
        }
        else
        {
          // IndexOf returns -1 if the target holds no ItemView from this list, which shifts the
          // grid one cell the wrong way.
          int index = this._items.IndexOf(this.target.GetComponent<ItemView>());
          float scrollRectXOffset = this._scrollRectTransform.rect.width / 2f;
          // Offset of the chosen cell's left edge minus half the frame width; e.g. index 3, cell
          // 200 and gap 20 give 660, minus 400 for an 800 frame, so the grid moves left by 260.
          double itemXPos = (double) this._grid.cellSize.x * index + (double) this._grid.spacing.x * index - scrollRectXOffset;
          gridRect.anchoredPosition = new Vector2(-(float) itemXPos, 0.0f);
        }
      }
      // Resets the scroll content so the offset set above is not added on top of an earlier scroll
      // position.
      scrollRect.content.anchoredPosition = Vector2.zero;
    }

    private void OnWeaponsUpgradeStarted(UpgradeInfo info)
    {
      // Passes true only when the upgrade that started belongs to the weapon on show.
      this._selectedItemView.SetUpgradeInProgress(info.Def.ItemId == this._selectedItemView.ItemId);
    }

    private void Start()
    {
      this._localizationData.OnChangeLocale += this.UpdateOffers;
      this._offersModule.OnBuyOffer.Subscribe(this._onBuyOffer = (x, y) => this.UpdateOffers());
      this._offersModule.OnAddedOffer.Subscribe(this._onAddedOffer = x => this.UpdateOffers());
      if (Tutorial.CurrentStep == TutorialStep.WeaponSelection)
      {              
        ItemView itemView = this._items.FirstOrDefault(i => i.ItemId == "ShotGun");
        if (itemView != null)
          itemView.GetComponent<Tutorial>().enabled = true;
      }
    }

    private void OnDestroy()
    {
      this._localizationData.OnChangeLocale -= this.UpdateOffers;
      this._offersModule.OnBuyOffer.Unsubscribe(this._onBuyOffer);
      this._offersModule.OnAddedOffer.Unsubscribe(this._onAddedOffer);
    }

    private void UnlockWeapon()
    {
      WeaponUpgradeDef upgrade = this._weaponsModule.GetNextOrLastUpgrade(this._selectedItemView.ItemId);
      // Unlocking costs the token price of the first upgrade step, paid in tokens of this weapon.
      if (this._moneyModule.Tokens(this._selectedItemView.ItemId) >= upgrade.TokenPrice)
      {
        SharedLogicCommand.WeaponsModule.UnlockWeapon(this._selectedItemView.ItemId);
        // Records that the unlock was shown for this weapon, so the unlock notice is not shown
        // again.
        PlayerPrefsExtended.SetBool("ITEM_UNLOCK_SHOWN_" + this._selectedItemView.ItemId, true);
        // A newly unlocked weapon is equipped at once.
        this.Equip();
      }
      else
        this.ShowNotEnoughTokens();
    }

    private void OnWeaponUnlocked(string weaponId)
    {
      if (this._offersModule.HasOfferForItem(weaponId))
        this._notificationsManager.AddNotification(new NotificationContainer()
        {
          ContentId = weaponId,
          Type = NotificationType.OfferScreen
        });
      this.FullRedraw();
    }

    public void Upgrade()
    {
      WeaponUpgradeDef upgrade = this._weaponsModule.GetNextOrLastUpgrade(this._selectedItemView.ItemId);
      // For a locked weapon, the upgrade button unlocks it instead.
      if (!this._weaponsModule.IsWeaponUnlocked(this._selectedItemView.ItemId))
      {
        this.UnlockWeapon();
      }
      else
      {
        // Only one upgrade can run at a time. If it is for this screen's weapon, the upgrade
        // screen opens; if it is for another weapon, a conflict dialog shows when tokens are
        // enough, and the token hint shows otherwise.
        if (this._upgradesModule.CurrentUpgrade.HasValue)
        {
          if (this._definitions.WeaponDefDict.ContainsKey(this._upgradesModule.CurrentUpgrade.Value.Def.ItemId) && this._definitions.WeaponDefDict[this._upgradesModule.CurrentUpgrade.Value.Def.ItemId].Id == this._upgradeDef.ItemId)
            this._gui.Show<UpgradeScreen>(GuiScreenType.Upgrade, false).ShowUpgrade(new UpgradeInfo(upgrade), this._definitions.WeaponUpgradeDefs);
          else if (this._moneyModule.Tokens(this._selectedItemView.ItemId) >= upgrade.TokenPrice)
            this._dialogUtils.ShowUpgradeConflict();
          else
            this._dialogUtils.WhereToGetWeaponTokensHint();
        }
        else
          this._gui.Show<UpgradeScreen>(GuiScreenType.Upgrade, false).ShowUpgrade(new UpgradeInfo(upgrade), this._definitions.WeaponUpgradeDefs);
      }
    }

    public void StartUpgrade()
    {
      SharedLogicCommand.UpgradesModule.BuyUpgrade(this._nextUpgradeDef.Id);
    }

    private void OnWeaponsUpgradeFinished(UpgradeInfo info)
    {
      ItemView itemView = this._items.FirstOrDefault(i => i.ItemId == info.Def.ItemId);
      if (itemView != null)
        itemView.SetUpgradeInProgress(false);
      this.FullRedraw();
    }
    
    private void FullRedraw()
    {
      List<WeaponDef> weaponDefs = this._definitions.WeaponDefs;
      for (int index = 0; index < this._items.Count; ++index)
        this._items[index].Setup(this._definitions.WeaponDefDict[weaponDefs[index].Id]);
      this.UpdateButtons();
      this.UpdateOffers();
    }

    private void OnEnable()
    {
      // Subscribed here and removed in OnDisable, so a hidden screen does not redraw. Removal
      // works because each delegate is compared by its target and method.
      this._moneyModule.OnTokenChanged.Subscribe(this.FullRedraw);
      this._carsModule.OnWeaponChanged.Subscribe(this.OnWeaponChanged);
      this._weaponsModule.OnWeaponsChanged.Subscribe(this.FullRedraw);
      this._weaponsModule.OnUnlockCompleted.Subscribe(this.OnWeaponUnlocked);
      this._upgradesModule.OnUpgradeFinished.Subscribe(this.OnWeaponsUpgradeFinished);
      this._upgradesModule.OnUpgradeStarted.Subscribe(this.OnWeaponsUpgradeStarted);
      this._description.fontSizeMax = this._localizationData.IsAsian ? 32f : 24f;
      // Before a garage car exists there is nothing to aim the camera at, so nothing is selected.
      if (SetupCarScreen.GarageCar == null)
        return;
      ItemView itemView = this._items.FirstOrDefault(i => i.ItemId == this._carsModule.ActiveCarClone.MainWeaponId);
      this.OnSelect(itemView);
    }

    private void OnDisable()
    {
      // If the player looked at a weapon without equipping it, the car's models are set back to
      // the weapon it really has.
      if (this._selectedItemView != null && this._selectedItemView.ItemId != this._carsModule.CurrentMainWeapon.Id)
        this.OnWeaponChanged(this._carsModule.CurrentMainWeapon.Id);
      this._moneyModule.OnTokenChanged.Unsubscribe(this.FullRedraw);
      this._carsModule.OnWeaponChanged.Unsubscribe(this.OnWeaponChanged);
      this._weaponsModule.OnWeaponsChanged.Unsubscribe(this.FullRedraw);
      this._weaponsModule.OnUnlockCompleted.Unsubscribe(this.OnWeaponUnlocked);
      this._upgradesModule.OnUpgradeFinished.Unsubscribe(this.OnWeaponsUpgradeFinished);
      this._upgradesModule.OnUpgradeStarted.Unsubscribe(this.OnWeaponsUpgradeStarted);
    }

    private void UpdateOffers()
    {
      if (this._offersModule.HasOffer(OfferType.WeaponsRestricted))
      {
        OfferState currentOffer = this._offersModule.GetCurrentOffer(OfferType.WeaponsRestricted);
        this._offerBanner.gameObject.SetActive(true);
        this._offerBanner.SetOffer(currentOffer);
      }
      else
        this._offerBanner.gameObject.SetActive(false);
    }

    private void OnSelect(ItemView itemView)
    {
      for (int index = 0; index < this._items.Count; ++index)
        this._items[index].Selected = this._items[index] == itemView;
      this._selectedItemView = itemView;
      this.OnWeaponChanged(this._selectedItemView.ItemId);
      // SetupCarScreen.GarageCar must be set here, because nothing checks it for null.
      GarageCameraController.instance.SetWeaponSelectionCam(SetupCarScreen.GarageCar._weaponRight);
      // The target is saved so that SetupGrid can scroll this item to the middle of the frame.
      this.target = itemView.GetComponent<RectTransform>();
    }

    public void OnSelect(string itemId, bool highlight = false)
    {
      ItemView itemView = this._items.FirstOrDefault(i => i.ItemId == itemId);
      // itemView is null for an unknown id, which throws here.
      itemView.HighLight(highlight);
      this.OnSelect(itemView);
    }

    private void OnWeaponChanged(string weaponId)
    {
      WeaponDef defById = this._weaponsModule.GetDefById(weaponId);
      F3DFXController garageCarWeaponFx = SetupCarScreen.GarageCar.GetComponentInChildren<F3DFXController>(true);
      garageCarWeaponFx.WeaponDef = defById;
      F3DFXController currentCarWeaponFx = SetupCarScreen.CurrentCar.GetComponentInChildren<F3DFXController>(true);
      currentCarWeaponFx.WeaponDef = defById;

      // The weapon on the current car is moved to the menu background layer so the menu camera
      // renders it.
      int layer = LayerMask.NameToLayer("MenuBackgroundCar");

      foreach (Transform child in currentCarWeaponFx.GetComponentsInChildren<Transform>(true))
        child.gameObject.layer = layer;
      this.FullRedraw();
    }

    private void UpdateButtons()
    {
      WeaponDef weaponDef = this._definitions.WeaponDefDict[this._selectedItemView.ItemId];
      this._description.text = this._localizationData.Get(weaponDef.Description);
      this._name.text = this._localizationData.Get(weaponDef.Name);
      int index;
      for (index = 0; index < this._buttons.Count; ++index)
        this._buttons[index].transform.parent.gameObject.SetActive(false);      
      if (this._weaponsModule.IsWeaponUnlocked(this._selectedItemView.ItemId))
      {
        this._equippedButton.transform.parent.gameObject.SetActive(this._selectedItemView.Equipped);
        this._equipButton.transform.parent.gameObject.SetActive(!this._selectedItemView.Equipped);
      }
      this._upgradeButton.gameObject.SetActive(!this._weaponsModule.IsLastUpgradeInstalled(this._selectedItemView.ItemId));
      // Before the first upgrade, the stats come from the first upgrade step.
      this._upgradeDef = this._weaponsModule.GetUpgrade(this._selectedItemView.ItemId) ?? this._weaponsModule.GetFirstUpgrade(this._selectedItemView.ItemId);
      this._nextUpgradeDef = this._weaponsModule.GetNextOrLastUpgrade(this._selectedItemView.ItemId);
      int tokens = this._moneyModule.Tokens(this._selectedItemView.ItemId);
      this._upgradeCost.text = string.Format("{0}/{1}", tokens, this._nextUpgradeDef.TokenPrice);
      // Fill share clamped to 0 to 1; e.g. 30 of 20 tokens still fills it fully. A price of 0
      // gives infinity, or NaN when the player also has 0 tokens.
      float fill = Mathf.Clamp01((float) tokens / (float) this._nextUpgradeDef.TokenPrice);
      this._upgradeSliderFill.fillAmount = fill;
      this._upgradeReanyAnim.SetActive(fill >= 1.0);
      this._damage.text = Mathf.RoundToInt(this._upgradeDef.UIDamage).ToString();
      // StringCache.builder is shared, so it is cleared before every use.
      StringCache.builder.Length = 0;
      StringCache.builder.ConcatFormat(this._parameterFormat, this._localizationData.Get("damage"), Mathf.RoundToInt(this._upgradeDef.UIDamage), string.Empty);
      this._damage.SetText(StringCache.builder);
      this._tooltips[0].SetupTooltip(Tooltip.TipType.DamageParameter);
      StringCache.builder.Length = 0;
      StringCache.builder.ConcatFormat(this._parameterFormat, this._localizationData.Get("Distance"), this._upgradeDef.MaxDistance, this._localizationData.Get("meters_short"));
      this._range.SetText(StringCache.builder);
      this._tooltips[1].SetupTooltip(Tooltip.TipType.DistanceParameter);
      StringCache.builder.Length = 0;
      if (this._firearms.Contains(this._upgradeDef.ItemId))
      {
        StringCache.builder.ConcatFormat(this._parameterFormat, this._localizationData.Get("firerate"), this._upgradeDef.UI_FireRate.ToString("G3"), this._localizationData.Get("seconds_short"));
        this._fireRate.SetText(StringCache.builder);
        this._tooltips[2].SetupTooltip(Tooltip.TipType.FirerateParameter);
      }
      else if (this._beams.Contains(this._upgradeDef.ItemId))
      {
        StringCache.builder.Append(this._localizationData.Get("beam"));
        this._fireRate.SetText(StringCache.builder);
        this._tooltips[2].SetupTooltip(Tooltip.TipType.FirerateBeamParameter);
      }
      else
        Debug.LogError("Can't set firerate for " + this._upgradeDef.ItemId);
      StringCache.builder.Length = 0;
      this._specialGO.SetActive(true);
      // Only these weapons show a special stat; every other weapon hides that row.
      if (this._upgradeDef.ItemId == "SoloGun" || this._upgradeDef.ItemId == "RailGun")
      {
        StringCache.builder.ConcatFormat(this._parameterFormat, this._localizationData.Get("Impulse"), this._upgradeDef.UI_Special.ToString("G3"), string.Empty);
        this._special.SetText(StringCache.builder);
        this._specialIcon.sprite = this._spritesDatabase.GetSprite("icon_param_impulse");
        this._tooltips[3].SetupTooltip(Tooltip.TipType.ImpulseParameter);
      }
      else if (this._upgradeDef.ItemId == "Seeker")
      {
        StringCache.builder.ConcatFormat(this._parameterFormat, this._localizationData.Get("blast_radius"), this._upgradeDef.UI_Special.ToString("G3"), this._localizationData.Get("meters_short"));
        this._special.SetText(StringCache.builder);
        this._specialIcon.sprite = this._spritesDatabase.GetSprite("icon_param_burstradius");
        this._tooltips[3].SetupTooltip(Tooltip.TipType.BlastRadiusParameter);
      }
      else if (this._upgradeDef.ItemId == "FlameRed")
      {
        StringCache.builder.ConcatFormat(this._parameterFormat, this._localizationData.Get("burn_damage"), this._upgradeDef.UI_Special.ToString("G3"), string.Empty);
        this._special.SetText(StringCache.builder);
        this._specialIcon.sprite = this._spritesDatabase.GetSprite("icon_param_burndamage");
        this._tooltips[3].SetupTooltip(Tooltip.TipType.BurnDamageParameter);
      }
      else
        this._specialGO.SetActive(false);
      StringCache.builder.Length = 0;
      // Levels are counted from zero, while the screen shows them from one.
      StringCache.builder.Append(this._upgradeDef.Level + 1);
      this._level.SetText(StringCache.builder);
      StringCache.builder.Length = 0;
      StringCache.builder.Append(!this._weaponsModule.IsWeaponUnlocked(this._selectedItemView.ItemId) ? this._localizationData.Get("unlock") : this._localizationData.Get("toUpgrade"));
      this._upgradeButtonText.SetText(StringCache.builder);
      this._rarity.ColorElements(weaponDef.Rarity, this._rarityImages);
      this._rarity.ColorElements(weaponDef.Rarity, this._rarityTexts);
      UpgradeInfo? currentUpgrade = this._upgradesModule.CurrentUpgrade;
      this._upgradeSlider.gameObject.SetActiveFast(!currentUpgrade.HasValue || currentUpgrade.Value.Def.ItemId != weaponDef.Id);
      this._upgradeTime.gameObject.SetActiveFast(currentUpgrade.HasValue && currentUpgrade.Value.Def.ItemId == weaponDef.Id);
      if (currentUpgrade.HasValue && currentUpgrade.Value.Def.ItemId == weaponDef.Id)
        this._upgradeButtonText.text = this._localizationData.Get("upgrade_speed_up");
      this._upgradeMarker.ShowMarker(this._weaponsModule.IsReadyToUnlock(this._selectedItemView.ItemId), tokens >= this._nextUpgradeDef.TokenPrice);
    }

    public void Equip()
    {
      SharedLogicCommand.CarsModule.SetActiveWeapon(this._selectedItemView.ItemId);
    }

    private void ShowNotEnoughTokens()
    {
      this._dialogUtils.WhereToGetWeaponTokensHint();
    }

    private void Update()
    {
      UpgradeInfo? currentUpgrade = this._upgradesModule.CurrentUpgrade;
      if (currentUpgrade.HasValue && currentUpgrade.Value.Def.ItemId == this._selectedItemView.ItemId)
      {
        TimeSpan timeSpan = this._upgradesModule.RemainUpgradeTime(this._sharedTime.Now);
        // Remaining time below zero means the upgrade is over but not yet finished on the server
        // side, so the label shows the completed text.
        if (timeSpan.TotalSeconds < 0.0)
          this._upgradeButtonText.text = this._localizationData.Get("upgrade_completed");
        else
        {
          this._stringBuilder.Length = 0;
          this._stringBuilder.Append(StringCache.FormatTime(timeSpan, this._localizationData));
          this._upgradeTime.SetText(this._stringBuilder);
        }
      }
    }
  }
}
