/*
 * Runs a car selection screen: Awake builds one ItemView per in-game car definition, and selecting
 * a view moves the garage camera, loads that car into the garage model and redraws its stats,
 * skill, level and action buttons. OnEnable and OnDisable attach and detach handlers for car,
 * token and upgrade events, most of which end in a redraw, while the offer banner is refreshed on
 * locale changes and offer purchases or additions subscribed in Start and released in OnDestroy.
 * The Upgrade action either unlocks a locked car, opens the upgrade popup, reports a conflicting
 * running upgrade, or opens the card shop, whose return reselects the car shown before.
 * SelectItemView and UpdateButtons fill shared state such as _selectedItemView, _currUpgradeDef
 * and _nextUpgrade that the later actions read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
	public partial class CarSelectScreen : MonoBehaviour
	{
		[InjectModule] private CarsModule _carsModule;
		[InjectModule] private UpgradesModule _upgradesModule;
		[InjectModule] private OffersModule _offersModule;
		[InjectModule] private MoneyModule _moneyModule;
		[Inject] private LordaraLib.SharedLogic.Definitions _definitions;
		[Inject] private LocalizationData _localizationData;
		[Inject] private Gui _gui;
		[Inject] private SharedTime _sharedTime;
		[Inject] private Rarity _rarity;
		[Inject] private SpritesDatabase _spriteDatabase;
		[Inject] private DesertWarsNotificationsManager _notificationsManager;
		[Inject] private DialogUtils _dialogUtils;

		/// <summary>
		/// One copy is instantiated under _container for each car definition whose IsInGame is set.
		/// </summary>
		[SerializeField] private ItemView _itemViewPrefab;
		[SerializeField] private Transform _container;
		[SerializeField] private GridLayoutGroup _grid;
		[SerializeField] private RectTransform _scrollRectTransform;
		/// <summary>
		/// SetupGrid uses this as the scroll rect's width delta when the screen aspect ratio lies
		/// strictly between 1.85 and 2.
		/// </summary>
		[SerializeField] private float wideScreenScrollXPos;
		[SerializeField] private PackageOfferBanner _offerBanner;
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _description;
		[SerializeField] private Image _abilityIcon;
		/// <summary>
		/// Placeholders are the localized label, the value and a suffix; only mobility passes a "%"
		/// suffix, the other stats pass an empty one.
		/// </summary>
		[SerializeField] private string _parameterFormat = "<size=18>{0}</size>\n<size=24><b>{1}</b></size>{2}";
		[SerializeField] private TextMeshProUGUI _armour;
		[SerializeField] private TextMeshProUGUI _speed;
		[SerializeField] private TextMeshProUGUI _weight;
		[SerializeField] private TextMeshProUGUI _mobility;
		[SerializeField] private TextMeshProUGUI _level;
		/// <summary>
		/// UpdateButtons hides the parent object of every button here first, then re-enables only
		/// those that apply to the selected car.
		/// </summary>
		[SerializeField] private List<Button> _buttons;
		[SerializeField] private Button _equippedButton;
		[SerializeField] private Button _equipButton;
		[SerializeField] private Button _buyNowButton;
		[SerializeField] private Button _upgradeButton;
		[SerializeField] private TextMeshProUGUI _upgradeButtonText;
		[SerializeField] private Image[] _rarityImages;
		[SerializeField] private TextMeshProUGUI[] _rarityTexts;
		[SerializeField] private UpgradeMarker _upgradeMarker;

		public UnityEngine.Events.UnityEvent OnSelectionChanged = new UnityEngine.Events.UnityEvent();

		/// <summary>
		/// Holds the views in the order of in-game cars in _definitions.CarDefs; FullRedraw relies
		/// on that order to match views to definitions by index.
		/// </summary>
		private readonly List<ItemView> _items = new List<ItemView>();
		private readonly System.Text.StringBuilder _stringBuilder = new System.Text.StringBuilder();
		private Resolution res;
		private ItemView _selectedItemView;
		/// <summary>
		/// Car shown when the card shop was opened; OnScreenChanged restores it and then clears it.
		/// </summary>
		private ItemView _selectedBeforeBuyTokens;
		/// <summary>
		/// RectTransform of the selected view, which SetupGrid centres in the horizontal layout;
		/// OnDisable clears it.
		/// </summary>
		private RectTransform target;
		private CarDef def;
		private bool isActiveCar;
		private bool enoughTokens;
		private int tokensCount;
		private float sliderValue;
		private CarUpgradeDef _currUpgradeDef;
		private CarUpgradeDef _nextUpgrade;
		/// <summary>
		/// The lambdas are kept in fields so OnDestroy can unsubscribe the same delegate instances
		/// that Start subscribed.
		/// </summary>
		private Action<OfferDef, List<ChestsRewardDef>> _onBuyOffer;
		private Action<OfferState> _onAddedOffer;

		public string SelectedCarId
		{
			// Valid only after a view has been selected, which OnEnable does.
			get { return _selectedItemView.ItemId; }
		}

		void Awake()
		{
			// Injection runs first, because the definitions and modules are read right below.
			ContainerHolder.Container.BuildUp(this);

			res = Screen.currentResolution;

			List<CarDef> items = _definitions.CarDefs;
			for (int i = 0; i < items.Count; i++)
			{
				// Cars without IsInGame get no view; FullRedraw applies the same filter so its
				// index stays aligned with _items.
				if (!items[i].IsInGame)
					continue;

				ItemView itemView = Instantiate(_itemViewPrefab, _container, false);
				itemView.Setup(_definitions.CarDefDict[items[i].Id]);
				itemView.OnSelect += OnSelect;
				_items.Add(itemView);
			}

			UpdateOffers();

		}

		void Start()
		{
			_localizationData.OnChangeLocale += UpdateOffers;

			// Both handlers ignore their arguments and only refresh the banner.
			_offersModule.OnBuyOffer.Subscribe(_onBuyOffer = (x, y) => { UpdateOffers(); });

			_offersModule.OnAddedOffer.Subscribe(_onAddedOffer = x => { UpdateOffers(); });
		}

		void OnEnable()
		{
			_carsModule.OnCarChanged.Subscribe(OnCarChanged);
			_carsModule.OnUnlockCompleted.Subscribe(OnCarUnlocked);
			_moneyModule.OnTokenChanged.Subscribe(FullRedraw);
			_upgradesModule.OnUpgradeStarted.Subscribe(OnCarUpgradeStarted);
			_upgradesModule.OnUpgradeFinished.Subscribe(OnCarUpgradeFinished);

			_gui.OnChangeScreen += OnScreenChanged;

			// Description text may grow to size 30 for Asian locales and 22 otherwise.
			_description.fontSizeMax = _localizationData.IsAsian ? 30 : 22;

			var selectedItemView = _items.FirstOrDefault(i => i.ItemId == _carsModule.ActiveCarId);
			// Falls back to the first view when the active car has no view; this needs at least
			// one in-game car.
			SelectItemView(selectedItemView == null ? _items[0] : selectedItemView);

			// Redraw comes after selection because UpdateButtons reads _selectedItemView.
			FullRedraw();
			UpdateOffers();
		}

		void OnDisable()
		{
			// A previewed car that differs from the active one would otherwise stay loaded in the
			// garage model after the screen closes.
			if (_selectedItemView.ItemId != _carsModule.ActiveCarId)
			{
				//select active car
				OnCarSelected(_carsModule.ActiveCarId);
			}

			_carsModule.OnCarChanged.Unsubscribe(OnCarChanged);
			_carsModule.OnUnlockCompleted.Unsubscribe(OnCarUnlocked);
			_moneyModule.OnTokenChanged.Unsubscribe(FullRedraw);
			_upgradesModule.OnUpgradeStarted.Unsubscribe(OnCarUpgradeStarted);
			_upgradesModule.OnUpgradeFinished.Unsubscribe(OnCarUpgradeFinished);
			if (_gui != null)
			{
				_gui.OnChangeScreen -= OnScreenChanged;
			}

			// With no target, the next SetupGrid places the grid at zero instead of centring a
			// car.
			target = null;
		}

		void OnDestroy()
		{
			_localizationData.OnChangeLocale -= UpdateOffers;
			_offersModule.OnBuyOffer.Unsubscribe(_onBuyOffer);
			_offersModule.OnAddedOffer.Unsubscribe(_onAddedOffer);
		}

		/// <summary>
		/// Reapplies each in-game definition to its view; for CarDefs [A in game, B not, C in
		/// game], _items[0] gets A and _items[1] gets C, then the details panel is redrawn.
		/// </summary>
		void FullRedraw()
		{
			var items = _definitions.CarDefs;
			int itemIndex = 0;
			for (int i = 0; i < items.Count; i++)
			{
				if (!items[i].IsInGame)
					continue;

				CarDef carDef = _definitions.CarDefDict[items[i].Id];

				_items[itemIndex++].Setup(carDef);
			}

			UpdateButtons();
		}

		void UpdateOffers()
		{
			// Only the CarUpgrade offer type drives this banner.
			if (_offersModule.HasOffer(OfferType.CarUpgrade))
			{
				var offer = _offersModule.GetCurrentOffer(OfferType.CarUpgrade);
				_offerBanner.gameObject.SetActive(true);
				_offerBanner.SetOffer(offer);
			}
			else
			{
				_offerBanner.gameObject.SetActive(false);
			}
		}

		void SetupGrid()
		{

			var width = (float) Screen.width;
			var height = (float) Screen.height;
			var ratio = width/height;

			// A 1024x768 screen (ratio 1.33) gets a two-row grid centred in a non-scrolling rect;
			// 1920x1080 (ratio 1.78) gets one row inside the scrollable viewport.
			bool shouldBeVertical = ratio < 1.45f;
			_grid.constraintCount = shouldBeVertical ? 2 : 1;
			_grid.CalculateLayoutInputVertical();

			var gridRect = _grid.GetComponent<RectTransform>();

			var scrollRect = _scrollRectTransform.GetComponent<ScrollRect>();
			scrollRect.enabled = !shouldBeVertical;

			if (shouldBeVertical)
			{
				gridRect.anchorMin = new Vector2(0.5f, 0.5f);
				gridRect.anchorMax = new Vector2(0.5f, 0.5f);
				gridRect.pivot = new Vector2(0.5f, 0.5f);

				gridRect.SetParent(_scrollRectTransform);
				gridRect.anchoredPosition = Vector2.zero;

				var scrollRectSizeDelta = _scrollRectTransform.sizeDelta;
				// Height fits two rows: top padding, two cells and the one gap between them.
				scrollRectSizeDelta.y = _grid.padding.top + _grid.cellSize.y * 2 + _grid.spacing.y;
				_scrollRectTransform.sizeDelta = scrollRectSizeDelta;
			}
			else
			{
				gridRect.anchorMin = new Vector2(0f, 1f);
				gridRect.anchorMax = new Vector2(0, 1f);
				gridRect.pivot = new Vector2(0, 1f);
				gridRect.SetParent(scrollRect.viewport);

				var scrollRectSizeDelta = _scrollRectTransform.sizeDelta;
				if (ratio > 1.85 && ratio < 2)
				{
					scrollRectSizeDelta.x = wideScreenScrollXPos;
				}
				else if (ratio >= 2f)
				{
					scrollRectSizeDelta.x = 2f;
				}
				else
				{
					scrollRectSizeDelta.x = 2f;
				}

				// Height fits a single row: top padding plus one cell.
				scrollRectSizeDelta.y = _grid.padding.top + _grid.cellSize.y;
				_scrollRectTransform.sizeDelta = scrollRectSizeDelta;

				if (target == null)
				{
					gridRect.anchoredPosition = Vector2.zero;
				}
				else
				{
					int index = _items.IndexOf(target.GetComponent<ItemView>());
					float scrollRectXOffset = _scrollRectTransform.rect.width/2;
					// With cell width 200, spacing 20, index 3 and a scroll rect 800 wide, carXPos
					// is 600 + 60 - 400 = 260, so the grid shifts left by 260 and the selected
					// cell's left edge sits at the rect's middle.
					float carXPos = _grid.cellSize.x*index + _grid.spacing.x * index - scrollRectXOffset;
					gridRect.anchoredPosition = new Vector2(-carXPos, 0);
				}
			}

			scrollRect.content.anchoredPosition = Vector2.zero;
		}

		private void OnScreenChanged(Component from, Component to)
		{
			// Coming back from the card shop this screen opened reselects the car shown then, so
			// the screen redraws with the new card count.
			if (from != null && from.GetType() == typeof(TokenPacksScreen) && _selectedBeforeBuyTokens != null)
			{
				OnSelect(_selectedBeforeBuyTokens);
				_selectedBeforeBuyTokens = null;
			}
		}

		void ShowNotEnoughTokens()
		{
			// Remembered so OnScreenChanged can reselect this car when the shop closes.
			_selectedBeforeBuyTokens = _selectedItemView;

			var screen = _gui.Show<TokenPacksScreen>(GuiScreenType.Popup, false);
			// The shop opens on the card packs for the selected car.
			screen.ShowPacksForItemId(_selectedItemView.ItemId);
		}

		void Update()
		{
			UpgradeInfo? upgradeInfo = _upgradesModule.CurrentUpgrade;
			if(upgradeInfo.HasValue)
			{
				// The label changes only while the running upgrade belongs to the selected car; a
				// negative remaining time shows the completed text instead of a countdown.
				if(upgradeInfo.Value.Def.ItemId == _selectedItemView.ItemId)
				{
					TimeSpan remainTime = _upgradesModule.RemainUpgradeTime(_sharedTime.Now);

					if (remainTime.TotalSeconds < 0)
					{
						_upgradeButtonText.text = _localizationData.Get("upgrade_completed");
					}
					else
					{
						// The one builder is cleared and refilled each frame and handed to
						// SetText.
						_stringBuilder.Length = 0;
						_stringBuilder.Append(StringCache.FormatTime(remainTime, _localizationData));
						_upgradeButtonText.SetText(_stringBuilder);
					}
				}
			}
		}

		void OnCarUpgradeStarted(UpgradeInfo info)
		{
			// Only the selected view is touched: it is marked in progress when the started upgrade
			// is its car and cleared otherwise.
			_selectedItemView.SetUpgradeInProgress(info.Def.ItemId == _selectedItemView.ItemId);
		}

		void OnCarUpgradeFinished(UpgradeInfo info)
		{
			// The finished car may have no view, in which case only the redraw runs.
			var item = _items.FirstOrDefault(i => i.ItemId == info.Def.ItemId);
			if (item != null)
			{
				item.SetUpgradeInProgress(false);
			}

			FullRedraw();
		}

		public void Equip()
		{
			// The new active car is loaded into the menu background model, then the ReflectionFx
			// found in the scene rebuilds its command buffer.
			SharedLogicCommand.CarsModule.SetActiveCar(_selectedItemView.ItemId);
			SetupCarBody(SetupCarScreen.CurrentCar, _selectedItemView.ItemId, "MenuBackgroundCar");
			UnityEngine.Object.FindObjectOfType<ReflectionFx>().UpdateCmdBuffer();
		}

		void SelectItemView(ItemView itemView)
		{	
			for (int i = 0; i < _items.Count; ++i)
			{
				// Exactly the given view ends up marked Selected.
				_items[i].Selected = _items[i]==itemView;
			}

			_selectedItemView = itemView;

			// The item id must be the name of a CarType member, or Enum.Parse throws.
			CarType carType = (CarType)Enum.Parse(typeof(CarType), itemView.ItemId);
			GarageCameraController.instance.SetCarSelectionPreset(carType);

			target = itemView.GetComponent<RectTransform>();
		}

		private void OnSelect(ItemView itemView)
		{
			SelectItemView(itemView);
			OnCarSelected(itemView.ItemId);
		}

		public void OnSelect(string itemId, bool highlight = false)
		{
			// The id must belong to a view, because the result is used without a null check.
			ItemView itemView = _items.FirstOrDefault(i => i.ItemId == itemId);
			itemView.HighLight(highlight);
			OnSelect(itemView);
		}

		void UpdateButtons()
		{
			def = _definitions.CarDefDict[_selectedItemView.ItemId];

			_name.text = _localizationData.Get(def.Name);

			for (int i = 0; i < _buttons.Count; i++)
			{
				_buttons[i].transform.parent.gameObject.SetActive(false);
			}

			isActiveCar = _carsModule.ActiveCarId == _selectedItemView.ItemId;
			// A car with no upgrade yet falls back to its first upgrade, so its stats show the
			// first level.
			_currUpgradeDef = _carsModule.GetUpgrade(_selectedItemView.ItemId) ?? _carsModule.GetFirstUpgrade(_selectedItemView.ItemId);
			_nextUpgrade = _carsModule.GetNextOrLastUpgrade(_selectedItemView.ItemId);
			tokensCount = _moneyModule.Tokens(_selectedItemView.ItemId);
			SkillDef skill = _definitions.SkillDefDict[_currUpgradeDef.SkillId];

			StringCache.builder.Length = 0;
			// A Boost of 0.15 becomes 15 and prints as "15" with the G3 format.
			float skillBonus = skill.Boost * 100;
			StringCache.builder.ConcatFormat(_localizationData.Get("skill_desc_" + skill.SkillType), skillBonus.ToString("G3"), skill.Time.ToString("G3"));
			_description.SetText(StringCache.builder);

			enoughTokens = tokensCount >= _nextUpgrade.TokenPrice;

			// With 30 cards and a price of 50, enoughTokens is false and the slider value is 0.6;
			// more cards than the price clamp it to 1.
			sliderValue = Mathf.Clamp01(tokensCount/(float)_nextUpgrade.TokenPrice);

			_abilityIcon.sprite = _spriteDatabase.GetSprite(skill.IconName);
			StringCache.builder.Length = 0;
			StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Durability"), _currUpgradeDef.HitPoints, string.Empty);
			_armour.SetText(StringCache.builder);
			StringCache.builder.Length = 0;
			StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Speed"), _currUpgradeDef.Speed, string.Empty);
			_speed.SetText(StringCache.builder);
			StringCache.builder.Length = 0;
			StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("RamDamage"), _currUpgradeDef.UI_Weight, string.Empty);
			_weight.SetText(StringCache.builder);
			StringCache.builder.Length = 0;
			StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Mobility"), _currUpgradeDef.UI_MobilityRating, "%");
			_mobility.SetText(StringCache.builder);

			StringCache.builder.Length = 0;
			// Level is stored from zero and shown from one.
			StringCache.builder.Append(_currUpgradeDef.Level + 1);
			_level.SetText(StringCache.builder);

			// An unlocked car shows either the equipped or the equip button; a locked one offers
			// unlock, which is interactable only with enough cards, plus buy-now when CanBeBought
			// is set.
			if (_carsModule.IsCarUnlocked(_selectedItemView.ItemId))
			{
				_equippedButton.transform.parent.gameObject.SetActive(isActiveCar);
				_equipButton.transform.parent.gameObject.SetActive(!isActiveCar);
				_upgradeButtonText.text = _localizationData.Get("toUpgrade");
				_upgradeButton.interactable = true;
				_buyNowButton.transform.parent.gameObject.SetActive(false);
			}
			else
			{
				_upgradeButtonText.text = _localizationData.Get(enoughTokens ? "unlock" : "NotEnoughCards");
				_buyNowButton.transform.parent.gameObject.SetActive(def.CanBeBought);
				_upgradeButton.interactable = enoughTokens;
			}

			// The upgrade button is hidden once the last upgrade is installed, whatever the branch
			// above set.
			_upgradeButton.SetActive(!_carsModule.IsLastUpgradeInstalled(_selectedItemView.ItemId));

			_rarity.ColorElements(def.Rarity, _rarityImages);
			_rarity.ColorElements(def.Rarity, _rarityTexts);

			UpgradeInfo? upgradeInfo = _upgradesModule.CurrentUpgrade;
			if (upgradeInfo.HasValue)
			{
				// When the running upgrade is this car's, the label switches to the speed-up text.
				if(upgradeInfo.Value.Def.ItemId == def.Id)
				{
					_upgradeButtonText.text = _localizationData.Get("upgrade_speed_up");
				}
			}

			_upgradeMarker.ShowMarker(_carsModule.IsReadyToUnlock(_selectedItemView.ItemId), enoughTokens);
		}

		private void OnCarSelected(string carId)
		{
			// A previewed selection loads into the garage car on the "Car" layer, while
			// OnCarChanged loads the active car into the menu background car.
			SetupCarBody(SetupCarScreen.GarageCar, carId, "Car");
			FullRedraw();
			OnSelectionChanged.Invoke();
		}

		private void OnCarChanged(string carId)
		{
			SetupCarBody(SetupCarScreen.CurrentCar, carId, "MenuBackgroundCar");
			FullRedraw();
			OnSelectionChanged.Invoke();
		}

		private void SetupCarBody(BodyChanger car, string carId, string layerName)
		{
			CarDef carDef = _definitions.CarDefDict[carId];

			car.LoadCarModel(carDef);
			int layer = LayerMask.NameToLayer(layerName);
			// Inactive children are included, so parts enabled later are already on the right
			// layer.
			foreach (Transform child in car.GetComponentsInChildren<Transform>(true))
			{
				child.gameObject.layer = layer;
			}

			var weaponFx = car.GetComponentInChildren<AlteDex.F3DFXController>();
			// The weapon is the main weapon of the active car, whichever carId was just loaded.
			string weaponId = _carsModule.GetMainWeaponIdbyCarId(_carsModule.ActiveCarId);
			var weaponDef = _definitions.WeaponDefDict[weaponId];
			weaponFx.WeaponDef = weaponDef;
			foreach(Transform child in weaponFx.GetComponentsInChildren<Transform>(true))
			{
				child.gameObject.layer = layer;
			}
		}

		void UnlockCar()
		{
			// Same steps as the locked-car branch of Upgrade.
			CarUpgradeDef nextUpgrade = _carsModule.GetNextOrLastUpgrade(_selectedItemView.ItemId);
			int tokens = _moneyModule.Tokens(_selectedItemView.ItemId);
			if (tokens < nextUpgrade.TokenPrice)
			{
				ShowNotEnoughTokens();
			}
			else
			{
				SharedLogicCommand.CarsModule.UnlockCar(_selectedItemView.ItemId);
				// Flag is stored per car id.
				PlayerPrefsExtended.SetBool("ITEM_UNLOCK_SHOWN_" + _selectedItemView.ItemId, true);
				Equip();
			}
		}

		void OnCarUnlocked(string carId)
		{
			// The upgrade-available notification is added only when an offer exists for the
			// unlocked car.
			if (_offersModule.HasOfferForItem(carId))
			{
				_notificationsManager.AddNotification(new NotificationContainer
				{
					ContentId = carId,
					Type = NotificationType.UPGRADE_AVAILABLE
				});
			}

			UpdateButtons();
		}

		public void Upgrade()
		{
			CarUpgradeDef nextUpgrade = _carsModule.GetNextOrLastUpgrade(_selectedItemView.ItemId);
			// A locked car is unlocked and equipped when it has enough cards, or the shop opens;
			// nothing else runs for it.
			if (!_carsModule.IsCarUnlocked(_selectedItemView.ItemId))
			{
				int tokens = _moneyModule.Tokens(_selectedItemView.ItemId);
				if (tokens < nextUpgrade.TokenPrice)
				{
					ShowNotEnoughTokens();
				}
				else
				{
					SharedLogicCommand.CarsModule.UnlockCar(_selectedItemView.ItemId);
					PlayerPrefsExtended.SetBool("ITEM_UNLOCK_SHOWN_" + _selectedItemView.ItemId, true);
					Equip();
				}
				return;
			}

			UpgradeInfo? currUpgradeInfo = _upgradesModule.CurrentUpgrade;
			if (currUpgradeInfo.HasValue)
			{
				// A running upgrade whose item id is not a car id blocks the upgrade: a conflict
				// dialog appears if the player could afford it, otherwise the shop opens.
				if (!_definitions.CarDefDict.ContainsKey(_upgradesModule.CurrentUpgrade.Value.Def.ItemId))
				{
					int tokens = _moneyModule.Tokens(_selectedItemView.ItemId);
					if (tokens >= nextUpgrade.TokenPrice)
					{
						_dialogUtils.ShowUpgradeConflict();
					}
					else
					{
						ShowNotEnoughTokens();
					}

					return;
				}

				// The check uses _currUpgradeDef, so UpdateButtons must have run for the selected
				// car; the popup opens only when the running upgrade belongs to this car.
				if (_definitions.CarDefDict[_upgradesModule.CurrentUpgrade.Value.Def.ItemId].Id == _currUpgradeDef.ItemId)
				{
					UpgradeScreen upgradeScreen = _gui.Show<UpgradeScreen>(GuiScreenType.Popup, false);
					upgradeScreen.ShowUpgrade(new UpgradeInfo(nextUpgrade), _definitions.CarUpgradeDefs);
				}
				else
				{ 
					int tokens = _moneyModule.Tokens(_selectedItemView.ItemId);
					if (tokens >= nextUpgrade.TokenPrice)
					{
						_dialogUtils.ShowUpgradeConflict();
					}
					else
					{
						ShowNotEnoughTokens();
					}
				}

			}
			else
			{
				// With no upgrade running, the popup opens for the next level.
				UpgradeScreen upgradeScreen = _gui.Show<UpgradeScreen>(GuiScreenType.Popup, false);
				upgradeScreen.ShowUpgrade(new UpgradeInfo(nextUpgrade), _definitions.CarUpgradeDefs);
			}
		}

		public void StartUpgrade()
		{
			// Buys the next level, so _nextUpgrade must have been set by
			// UpdateButtons for the selected car before this runs.
			SharedLogicCommand.UpgradesModule.BuyUpgrade(_nextUpgrade.Id);
		}
	}
}
