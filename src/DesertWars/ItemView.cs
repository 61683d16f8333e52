/*
 * A Unity UI tile for one car or weapon. It shows the icon, a rarity tint, token progress toward
 * the next upgrade, the lock state, the level, whether the item is equipped and an upgrade
 * countdown. Awake injects its dependencies through the container, and one of the two Setup
 * overloads must then run to fill the view from the modules' current state. Afterwards Update only
 * refreshes the countdown while the upgrade module's current upgrade targets this ItemId. Text is
 * built in the shared StringCache.builder, which each user clears before writing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LordaraLib.SharedLogic.Modules;
using UnityEngine.EventSystems;
using System.Globalization;
using UnityDI;

namespace DesertWars
{
    public partial class ItemView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private GameObject _lockedState;
        [SerializeField] private GameObject _highlight;
        [SerializeField] private GameObject _readyToUnlockState;
        [SerializeField] private GameObject _upgradeSliderCanvasGroup;
        [SerializeField] private GameObject _upgradeLevelTxt;
        [SerializeField] private Image _icon;
        [SerializeField] private Image[] _rarityImages;
        [SerializeField] private TextMeshProUGUI _partsAmount;
        [SerializeField] private TextMeshProUGUI _upgradeTime;
        [SerializeField] private TextMeshProUGUI _upgradeLevel;
        [SerializeField] private Image _upgradeSliderFill;
        [SerializeField] private Sprite _defaultSliderSprite;
        [SerializeField] private Sprite _readySliderSprite;
        [SerializeField] private Color _defaultUpgradeSignColor;
        [SerializeField] private Color _readyUpgradeSignColor;
        [SerializeField] private UpgradeMarker _upgradeMarker;
        [SerializeField] private Material _lockedMaterial;
        [SerializeField] private ParticleSystem _upgradeInProgress;
        [SerializeField] private Image _selected;
        [SerializeField] private Image _equipped;

        /// <summary>
        /// These fields are filled by BuildUp in Awake, so the Setup methods and Update depend on
        /// Awake having run first.
        /// </summary>
        [Inject] private CarsModule _carsModule;
        [Inject] private WeaponsModule _weaponsModule;
        [Inject] private MoneyModule _moneyModule;
        [Inject] private UpgradesModule _upgradesModule;
        [Inject] private SharedTime _sharedTime;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private Rarity _rarity;
        [Inject] private DefinitionsContainer _definitions;
        [Inject] private LocalizationData _localization;

        private CarUpgradeDef _currentUpgradeDef;
        private CarUpgradeDef _carNextUpgrade;
        private WeaponUpgradeDef _weaponUpgradeDef;
        private WeaponUpgradeDef _weaponNextUpgrade;
        /// <summary>
        /// Only the car Setup stores these two values; the weapon Setup keeps its token count and
        /// upgrade flag in locals.
        /// </summary>
        private int _tokensCount;
        private bool _canUpgrade;
        private float sliderValue;
        private int _levelValue;

        public string ItemId { get; private set; }

        /// <summary>
        /// The event starts with a no-op handler, so the click methods can call Invoke without
        /// checking for null.
        /// </summary>
        public event Action<ItemView> OnSelect = EmptySelectHandler;

        private void Awake()
        {
            // Until a Setup call decides otherwise, the tile starts in the locked state with no
            // highlight.
            ContainerHolder.Container.BuildUp(this);
            _lockedState.SetActiveFast(true);
            _highlight.SetActive(false);
        }

        public virtual void Setup(CarDef def)
        {
            // If injection left the localization null, it is resolved directly, because Update
            // passes it to FormatTime.
            if (_localization == null)
            {
                _localization = ContainerHolder.Container.Resolve<LocalizationData>();
            }

            ItemId = def.Id;
            // Uses the installed upgrade, or the first one when nothing is installed yet.
            _currentUpgradeDef = _carsModule.GetUpgrade(def.Id) ?? _carsModule.GetFirstUpgrade(def.Id);
            _carNextUpgrade = _carsModule.GetNextOrLastUpgrade(def.Id);
            _tokensCount = _moneyModule.Tokens(def.Id);
            // The last-upgrade check stops a fully upgraded item from showing as upgradable even
            // when it has enough tokens for the returned upgrade's price.
            _canUpgrade = _tokensCount >= _carNextUpgrade.TokenPrice && !_carsModule.IsLastUpgradeInstalled(def.Id);
            Sprite icon = _spritesDatabase.GetSprite(def.Icon);
            if (icon != null)
            {
                _icon.sprite = icon;
            }

            for (int i = 0; i < _rarityImages.Length; i++)
            {
                _rarityImages[i].color = _rarity.GetRarity(def.Rarity).Color;
            }

            // While this item is the one being upgraded, the ready badge stays hidden whatever the
            // token count.
            if (_upgradesModule.CurrentUpgrade != null && _upgradesModule.CurrentUpgrade.Value.Def.ItemId == ItemId)
            {
                _readyToUnlockState.SetActive(false);
            }
            else
            {
                _readyToUnlockState.SetActive(_canUpgrade);
            }

            // Example: 30 tokens against a price of 50 gives a fill of 0.6; 80 against 50 gives
            // 1.6, which is clamped to 1.
            sliderValue = Mathf.Clamp01((float) _tokensCount / _carNextUpgrade.TokenPrice);
            StringCache.builder.Length = 0;
            if (_canUpgrade)
            {
                // When an upgrade is affordable, the owned count is tinted, e.g. "80/50" with 80
                // coloured.
                StringCache.builder.ConcatFormat("<color=#48D2F9FF>{0}</color>/{1}", _tokensCount, _carNextUpgrade.TokenPrice);
            }
            else
            {
                StringCache.builder.ConcatFormat("{0}/{1}", _tokensCount, _carNextUpgrade.TokenPrice);
            }

            _partsAmount.SetText(StringCache.builder);

            _upgradeSliderFill.fillAmount = sliderValue;

            // The slider only uses the ready sprite and colour for an unlocked, upgradable item; a
            // locked item always gets the defaults here.
            if (_carsModule.IsCarUnlocked(ItemId))
            {
                Unlock();
                _upgradeSliderFill.sprite = !_canUpgrade ? _defaultSliderSprite : _readySliderSprite;
                _upgradeSliderFill.color = !_canUpgrade ? _defaultUpgradeSignColor : _readyUpgradeSignColor;
            }
            else
            {
                Lock();
                _upgradeSliderFill.sprite = _defaultSliderSprite;
                _upgradeSliderFill.color = _defaultUpgradeSignColor;
            }

            bool readyToUnlock = _carsModule.IsReadyToUnlock(ItemId);
            _upgradeMarker.ShowMarker(readyToUnlock, _canUpgrade);
            // This overrides the colour set just above: the ready colour is used whenever the item
            // is ready to unlock or can be upgraded, so a locked item that is ready to unlock also
            // turns ready-coloured.
            _upgradeSliderFill.color = (!readyToUnlock && !_canUpgrade)
                ? _defaultUpgradeSignColor
                : _readyUpgradeSignColor;
            // Equipped means this car is the active car.
            Level = GetUpgradeLevel(ItemId);
            Equipped = _carsModule.ActiveCarId == ItemId;
            SetUpgradeInProgress(_upgradesModule.CurrentUpgrade != null &&
                                 _upgradesModule.CurrentUpgrade.Value.Def.ItemId == ItemId);

            // Clears the countdown text; Update writes it again while this item's upgrade is
            // running.
            StringCache.builder.Length = 0;
            StringCache.builder.Append(string.Empty);
            _upgradeTime.SetText(StringCache.builder);
        }

        /// <summary>
        /// Mirrors the car overload using the weapon module, but keeps tokens and the upgrade flag
        /// local, and counts as equipped when the weapon is on the current car.
        /// </summary>
        public virtual void Setup(WeaponDef def)
        {
            ItemId = def.Id;
            if (_localization == null)
            {
                _localization = ContainerHolder.Container.Resolve<LocalizationData>();
            }

            Sprite icon = _spritesDatabase.GetSprite(def.Icon);
            if (icon != null)
            {
                _icon.sprite = icon;
            }

            for (int i = 0; i < _rarityImages.Length; i++)
            {
                _rarityImages[i].color = _rarity.GetRarity(def.Rarity).Color;
            }

            _weaponUpgradeDef = _weaponsModule.GetUpgrade(def.Id) ?? _weaponsModule.GetFirstUpgrade(def.Id);
            _weaponNextUpgrade = _weaponsModule.GetNextOrLastUpgrade(def.Id);
            int tokensCount = _moneyModule.Tokens(def.Id);
            bool canUpgrade = tokensCount >= _weaponNextUpgrade.TokenPrice &&
                              !_weaponsModule.IsLastUpgradeInstalled(def.Id);
            _readyToUnlockState.SetActive(canUpgrade);
            if (_upgradesModule.CurrentUpgrade != null && _upgradesModule.CurrentUpgrade.Value.Def.ItemId == ItemId)
            {
                _readyToUnlockState.SetActive(false);
            }
            else
            {
                _readyToUnlockState.SetActive(canUpgrade);
            }

            // Same fill as for cars, e.g. 10 tokens against a price of 40 gives 0.25.
            sliderValue = Mathf.Clamp01((float) tokensCount / _weaponNextUpgrade.TokenPrice);
            StringCache.builder.Length = 0;
            if (canUpgrade)
            {
                StringCache.builder.ConcatFormat("<color=#48D2F9FF>{0}</color>/{1}", tokensCount, _weaponNextUpgrade.TokenPrice);
            }
            else
            {
                StringCache.builder.ConcatFormat("{0}/{1}", tokensCount, _weaponNextUpgrade.TokenPrice);
            }

            _partsAmount.SetText(StringCache.builder);

            _upgradeSliderFill.fillAmount = sliderValue;

            if (_weaponsModule.IsWeaponUnlocked(ItemId))
            {
                Unlock();
                _upgradeSliderFill.sprite = !canUpgrade ? _defaultSliderSprite : _readySliderSprite;
                _upgradeSliderFill.color = !canUpgrade ? _defaultUpgradeSignColor : _readyUpgradeSignColor;
            }
            else
            {
                Lock();
                _upgradeSliderFill.sprite = _defaultSliderSprite;
                _upgradeSliderFill.color = _defaultUpgradeSignColor;
            }

            // As in the car overload, this recolours the slider after the lock branch, so
            // ready-to-unlock also selects the ready colour.
            bool readyToUnlock = _weaponsModule.IsReadyToUnlock(ItemId);
            _upgradeMarker.ShowMarker(readyToUnlock, canUpgrade);
            _upgradeSliderFill.color = (!readyToUnlock && !canUpgrade)
                ? _defaultUpgradeSignColor
                : _readyUpgradeSignColor;
            Level = GetUpgradeLevel(ItemId);
            Equipped = _carsModule.IsWeaponEquippedOnCurrentCar(ItemId);
            SetUpgradeInProgress(_upgradesModule.CurrentUpgrade != null &&
                                 _upgradesModule.CurrentUpgrade.Value.Def.ItemId == ItemId);
            StringCache.builder.Length = 0;
            StringCache.builder.Append(string.Empty);
            _upgradeTime.SetText(StringCache.builder);
        }

        private void Update()
        {
            // The method returns early when no upgrade is running or the running one belongs to
            // another item, so only the tile being upgraded touches the shared builder each frame.
            if (_upgradesModule.CurrentUpgrade == null)
            {
                return;
            }

            if (_upgradesModule.CurrentUpgrade.Value.Def.ItemId != ItemId)
            {
                return;
            }

            // Once the remaining time reaches zero or below, the timer text is cleared and the
            // progress slider shows again; before that, the slider hides and the formatted time is
            // shown.
            TimeSpan remain = _upgradesModule.RemainUpgradeTime(_sharedTime.Now);
            StringCache.builder.Length = 0;
            if (remain.TotalSeconds <= 0)
            {
                StringCache.builder.Append(string.Empty);
                _upgradeTime.SetText(StringCache.builder);
                _upgradeSliderCanvasGroup.SetActive(true);
            }
            else
            {
                StringCache.builder.Length = 0;
                _upgradeTime.SetText(StringCache.FormatTime(remain, _localization));
                _upgradeSliderCanvasGroup.SetActive(false);
            }
        }

        private void Unlock()
        {
            _lockedState.SetActive(false);
            _upgradeLevelTxt.SetActiveFast(true);
            // Restores the image's default material, undoing the locked material that Lock
            // applies.
            _icon.material = _icon.defaultMaterial;
        }

        private void Lock()
        {
            _lockedState.SetActive(true);
            // The level text stays hidden while the item is locked.
            _upgradeLevelTxt.SetActiveFast(false);
            _icon.material = _lockedMaterial;
        }

        private int GetUpgradeLevel(string itemId)
        {
            // Membership in the car definition dictionary decides which module is asked; any other
            // id is looked up as a weapon.
            UpgradeDef upgrade = _definitions.Defs.CarDefDict.ContainsKey(itemId)
                ? (UpgradeDef) _carsModule.GetUpgrade(itemId)
                : _weaponsModule.GetUpgrade(itemId);
            // The shown level is one above the installed upgrade's level: no upgrade gives 1, and
            // an upgrade with Level 2 gives 3.
            return upgrade == null ? 1 : upgrade.Level + 1;
        }

        /// <summary>
        /// Plays or stops the in-progress particle effect; both Setup overloads call it with
        /// whether this item is the current upgrade.
        /// </summary>
        public void SetUpgradeInProgress(bool isInProgress)
        {
            if (isInProgress)
            {
                _upgradeInProgress.Play();
            }
            else
            {
                _upgradeInProgress.Stop();
            }
        }

        /// <summary>
        /// The selection state lives only in the enabled flag of its image, so reading it returns
        /// whatever was last set or serialized.
        /// </summary>
        public bool Selected
        {
            get { return _selected.enabled; }
            set { _selected.enabled = value; }
        }

        public bool Equipped
        {
            get { return _equipped.enabled; }
            set { _equipped.enabled = value; }
        }

        public int Level
        {
            get { return _levelValue; }
            set
            {
                _levelValue = value;
                // Invariant culture keeps the digits independent of the device locale.
                _upgradeLevel.text = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSelect.Invoke(this);
        }

        /// <summary>
        /// Lets a UI button raise the same selection event as a pointer click on the tile.
        /// </summary>
        public void OnClick()
        {
            OnSelect.Invoke(this);
        }

        public void HighLight(bool show)
        {
            _highlight.SetActiveFast(show);
        }

        private void OnDisable()
        {
            // Hides the highlight on disable, so a re-enabled tile does not come back highlighted.
            _highlight.SetActive(false);
        }

        private static void EmptySelectHandler(ItemView item)
        {
        }
    }
}
