/*
 * Drives the garage setup screen: it shows the current car's and main weapon's stats, upgrade and
 * unlock markers and the garage offer banner, and opens child screens for changing car or weapon.
 * Awake injects dependencies and wires the click sound, offer and locale events, and OnDestroy
 * detaches those events again. OnEnable reloads the current car and weapon upgrade defs into two
 * fields every time the screen becomes active, and UpdateAbilities then formats the detailed
 * parameters from those same fields, so it has to run after them. Each stat string is built in the
 * shared StringCache.builder, which is cleared before every use.
 */
using DarkTonic.MasterAudio;
using UnityDI;
using LordaraLib.SharedLogicClient;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public class SetupCarScreen : MenuScreenBase, IScreen
    {
        public static BodyChanger GarageCar, CurrentCar;

        [InjectModule]
        protected CarsModule _carsModule;

        [InjectModule]
        protected UpgradesModule _upgradesModule;

        [InjectModule]
        protected OffersModule _offersModule;

        [InjectModule]
        protected WeaponsModule _weaponsModule;

        [Inject]
        [SerializeField]
        protected ChestsPopupSlots _chestsPopupSlots;

        [Inject]
        [SerializeField]
        protected LocalE2CLevelController _levelInitializer;

        [Inject]
        [SerializeField]
        private DefinitionsContainer _definitions;

        [Inject]
        [SerializeField]
        private MenuButton[] _buttons;

        [Inject]
        [SerializeField]
        private SwitchCamerasWithAnim _switchCamerasWithAnim;

        [Inject]
        [SerializeField]
        private SpritesDatabase _spriteDatabase;

        [SerializeField]
        private TextMeshProUGUI _carName;

        [SerializeField]
        private TextMeshProUGUI _carHealth;

        [SerializeField]
        private TextMeshProUGUI _carSpeed;

        [SerializeField]
        private TextMeshProUGUI _carLvl;

        [SerializeField]
        private Image _carAbilityIcon;

        [SerializeField]
        private TextMeshProUGUI _weaponName;

        [SerializeField]
        private TextMeshProUGUI _weaponDamage;

        [SerializeField]
        private TextMeshProUGUI _weaponRange;

        [SerializeField]
        private TextMeshProUGUI _weaponLvl;

        [SerializeField]
        private TextMeshProUGUI _armour;

        [SerializeField]
        private TextMeshProUGUI _speed;

        [SerializeField]
        private TextMeshProUGUI _weight;

        [SerializeField]
        private TextMeshProUGUI _mobility;

        [SerializeField]
        private TextMeshProUGUI _damage;

        [SerializeField]
        private TextMeshProUGUI _range;

        [SerializeField]
        private TextMeshProUGUI _fireRate;

        [SerializeField]
        private TextMeshProUGUI _special;

        [SerializeField]
        private GameObject _specialGO;

        [SerializeField]
        private Image _specialIcon;

        /// <summary>
        /// Layout for one parameter: {0} is the localized label at size 18, then a line break, {1}
        /// the value in bold at size 24, and {2} a unit suffix placed right after the value. For
        /// label "Speed", value 120 and an empty suffix the result is
        /// "&lt;size=18&gt;Speed&lt;/size&gt;\n&lt;size=24&gt;&lt;b&gt;120&lt;/b&gt;&lt;/size&gt;".
        /// </summary>
        [SerializeField]
        private string _parameterFormat = "<size=18>{0}</size>\n<size=24><b>{1}</b></size>{2}";

        [Inject]
        private LocalizationData _localizationData;

        [Inject]
        [SerializeField]
        private Tooltip[] _tooltips;

        [Inject]
        [SerializeField]
        private Rarity _rarity;

        [SerializeField]
        private PackageOfferBanner _offerBanner;

        [SerializeField]
        private GameObject _carUpgradeSign;

        [SerializeField]
        private GameObject _weaponUpgradeSign;

        [SerializeField]
        private GameObject _carUnlockSign;

        [SerializeField]
        private GameObject _weaponUnlockSign;

        [SerializeField]
        private Image[] _carRarityImages;

        [SerializeField]
        private Image[] _weaponRarityImages;

        /// <summary>
        /// Weapon item ids whose fire rate is shown as a number in seconds; UpdateAbilities matches
        /// ids exactly, so a weapon in neither this list nor _beams gets no fire-rate text and logs
        /// an error.
        /// </summary>
        private List<string> _firearms = new List<string>{ "Vulcan", "Sniper", "ShotGun", "SoloGun", "Seeker","PlasmaGun","RailGun" };

        /// <summary>
        /// Weapon item ids shown with a localized "beam" label instead of a numeric fire rate.
        /// </summary>
        private List<string> _beams = new List<string> { "LaserImpulse", "LightningGun", "PlasmaBeam", "PlasmaBeamHeavy", "FlameRed" };

        /// <summary>
        /// Car and weapon upgrade defs cached by OnEnable and read afterwards by UpdateAbilities.
        /// </summary>
        private UpgradeDef _carUpgradeDef;

        private UpgradeDef _weaponUpgradeDef;

        /// <summary>
        /// Keeps the exact delegate passed to Subscribe so OnDestroy can unsubscribe that same
        /// instance; a freshly written lambda there would not match it.
        /// </summary>
        private System.Action<OfferDef, List<ChestsRewardDef>> _onBuyOffer;

        void Awake()
        {
            // Fills the [Inject] and [InjectModule] fields first, because every following line
            // uses them.
            ContainerHolder.Container.BuildUp(this);
            _localizationData.OnChangeLocale += UpdateOffers;

            // Passing true also collects buttons on inactive children, so buttons that are hidden
            // at this point still get the click sound.
            foreach (Button button in GetComponentsInChildren<Button>(true))
            {
                button.onClick.AddListener(() => { MasterAudio.PlaySound("UiClick"); });
            }

            if (_offersModule.HasNewOffers())
            {
                SharedLogicCommand.DesertWarsOffersModule.UpdateOffers();
            }

            _offersModule.OnBuyOffer.Subscribe(_onBuyOffer = (o, r) => UpdateOffers());

            UpdateOffers();

            // Labels mapped to the actions for the generated controls; the special-ability entry
            // has no action. ChangeCar and MainGun are void wrappers so they fit UnityAction.
            _actions = new Dictionary<string, UnityEngine.Events.UnityAction>()
{
			{ "Speacial ability", null },
			{ "ChangeCar", ChangeCar },
			{ "Gun", MainGun }
};

            CreateControls();
            // The tutorial marker goes on _buttons[2], the same button that OnEnable uses for the
            // weapon upgrade and unlock indicators.
            Tutorial tutorial = _buttons[2].gameObject.AddComponent<Tutorial>();
            tutorial.Setup(TutorialStep.ExtraGunAbilityScreen, Tutorial.ArrowSide.Top);
        }

        void OnDestroy()
        {
            // Detaches both handlers added in Awake so the destroyed screen is no longer called
            // back by the locale data or the offers module.
            _localizationData.OnChangeLocale -= UpdateOffers;
            _offersModule.OnBuyOffer.Unsubscribe(_onBuyOffer);
        }

        private void UpdateOffers()
        {
            // When no garage offer exists the banner is hidden; the branch with an offer makes it
            // visible again when one returns.
            if (_offersModule.HasOffer(OfferType.GarageBanner))
            {
                OfferState offer = _offersModule.GetCurrentOffer(OfferType.GarageBanner);
                _offerBanner.gameObject.SetActive(true);
                _offerBanner.SetOffer(offer);
            }
            else
            {
                _offerBanner.gameObject.SetActive(false);
            }
        }

        public void OnEnable()
        {
            GarageCameraController.instance.ResetPosition();

            // At most one of the two upgrade signs lights up, since the current upgrade has a
            // single type, Car or Weapon; with no current upgrade both signs and both button
            // indicators are cleared. _buttons[1] carries the car indicators and _buttons[2] the
            // weapon ones.
            if (_upgradesModule.CurrentUpgrade != null)
            {
                _carUpgradeSign.SetActive(_upgradesModule.CurrentUpgrade.Value.Def.UpgradeType == UpgradeType.Car);
                _weaponUpgradeSign.SetActive(_upgradesModule.CurrentUpgrade.Value.Def.UpgradeType == UpgradeType.Weapon);
                _buttons[1].ShowUpgradeIndicator(_upgradesModule.CurrentUpgrade.Value.Def.UpgradeType == UpgradeType.Car);
                _buttons[2].ShowUpgradeIndicator(_upgradesModule.CurrentUpgrade.Value.Def.UpgradeType == UpgradeType.Weapon);
            }
            else
            {
                _carUpgradeSign.SetActive(false);
                _weaponUpgradeSign.SetActive(false);
                _buttons[1].ShowUpgradeIndicator(false);
                _buttons[2].ShowUpgradeIndicator(false);
            }

            // A notification shows when an item can be upgraded or the ready-for-unlock array is
            // non-empty.
            _carUnlockSign.SetActiveFast(_carsModule.HasCarReadyForUpgrade() || _carsModule.HasCarReadyForUnlock().Length > 0);
            _weaponUnlockSign.SetActiveFast(_weaponsModule.HasWeaponReadyForUpgrade() || _weaponsModule.HasWeaponReadyForUnlock().Length > 0);
            _buttons[1].ShowNotification(_carsModule.HasCarReadyForUpgrade() || _carsModule.HasCarReadyForUnlock().Length > 0);
            _buttons[2].ShowNotification(_weaponsModule.HasWeaponReadyForUpgrade() || _weaponsModule.HasWeaponReadyForUnlock().Length > 0);

            // Values are read again on every enable, so changes made while the screen was inactive
            // appear the next time it becomes active.
            _carUpgradeDef = _carsModule.CurrentCarUpgrade;
            _weaponUpgradeDef = _carsModule.CurrentWeaponUpgrade;
            _carName.text = _localizationData.Get(_definitions.Defs.CarDefDict[_carUpgradeDef.ItemId].Name);
            _carHealth.text = _carUpgradeDef.HitPoints.ToStringFast();
            _carSpeed.text = _carUpgradeDef.Speed.ToStringFast();
            // Levels are stored from zero and shown from one: Level 0 displays "1", Level 4
            // displays "5".
            _carLvl.text = (_carUpgradeDef.Level + 1).ToStringFast();
            // The ability sprite name comes from the lowercased car id, e.g. id "Rover" looks up
            // "ui_ability_rover".
            _carAbilityIcon.sprite = _spriteDatabase.GetSprite("ui_ability_" + _carUpgradeDef.ItemId.ToLower());

            _weaponName.text = _localizationData.Get(_definitions.Defs.WeaponDefDict[_weaponUpgradeDef.ItemId].Name);
            // Damage is rounded to a whole number for display, e.g. 12.6 shows "13".
            _weaponDamage.text = Mathf.RoundToInt(_weaponUpgradeDef.UIDamage).ToString();

            // Clearing the shared builder keeps earlier text out of this string; the same reset
            // comes before every use in UpdateAbilities.
            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat("{0} m", _weaponUpgradeDef.MaxDistance);
            _weaponRange.SetText(StringCache.builder);
            _weaponLvl.text = (_weaponUpgradeDef.Level + 1).ToStringFast();

            // The rarity images and the name text both take the colour of the rarity stored in the
            // item's definition.
            _rarity.ColorElements(_definitions.Defs.CarDefDict[_carUpgradeDef.ItemId].Rarity, _carRarityImages);
            _rarity.ColorElements(_definitions.Defs.CarDefDict[_carUpgradeDef.ItemId].Rarity, _carName);

            _rarity.ColorElements(_definitions.Defs.WeaponDefDict[_weaponUpgradeDef.ItemId].Rarity, _weaponRarityImages);
            _rarity.ColorElements(_definitions.Defs.WeaponDefDict[_weaponUpgradeDef.ItemId].Rarity, _weaponName);

            UpdateAbilities();
        }

        public void Play()
        {
            _levelInitializer.LoadLevel();
        }

        public void Chips()
        {
            _gui.Show<ChipPicker>(GuiScreenType.Child, false);
        }
        public void MainGun()
        {
            DoChangeMainGun();
        }
        public void ChangeCar()
        {
            DoChangeCar();
        }

        /// <summary>
        /// Returns the child screen that was shown so a caller can work with it; ChangeCar discards
        /// the result.
        /// </summary>
        public CarSelectScreen DoChangeCar()
        {
            return _gui.Show<CarSelectScreen>(GuiScreenType.Child, false);
        }

        public WeaponSelectScreen DoChangeMainGun()
        {
            return _gui.Show<WeaponSelectScreen>(GuiScreenType.Child, false);
        }

        #region Showing screen

        public void OnScreenEvent( ScreenEvent evt )
        {
            // The camera switcher is resolved from the container on every event, replacing
            // whatever was injected or set in the inspector.
            _switchCamerasWithAnim = ContainerHolder.Container.Resolve<SwitchCamerasWithAnim>();

            switch ( evt )
            {
                case ScreenEvent.Shown:
                    _switchCamerasWithAnim.Show();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Fills the detailed car and weapon parameter texts through _parameterFormat. Tooltip
        /// slots are positional: 0 damage, 1 distance, 2 fire rate, 3 special.
        /// </summary>
        private void UpdateAbilities()
        {
            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Durability"), _carUpgradeDef.HitPoints, string.Empty);
            _armour.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Speed"), _carUpgradeDef.Speed, string.Empty);
            _speed.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("RamDamage"), _carUpgradeDef.UI_Weight, string.Empty);
            _weight.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            // Mobility is the only car value with a suffix, "%" written right after the number.
            StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Mobility"), _carUpgradeDef.UI_MobilityRating, "%");
            _mobility.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("damage"), Mathf.RoundToInt(_weaponUpgradeDef.UIDamage), string.Empty);
            _damage.SetText(StringCache.builder);
            _tooltips[0].SetupTooltip(Tooltip.TipType.DamageParameter);

            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Distance"), _weaponUpgradeDef.MaxDistance, _localizationData.Get("meters_short"));
            _range.SetText(StringCache.builder);
            _tooltips[1].SetupTooltip(Tooltip.TipType.DistanceParameter);

            // Reset before the branch so the beam case, which appends instead of formatting,
            // starts from empty text. An unmatched weapon id leaves _fireRate and tooltip 2 as
            // they were set for the previous weapon.
            StringCache.builder.Length = 0;
            if (_firearms.Contains(_weaponUpgradeDef.ItemId))
            {
                // G3 keeps three significant digits, e.g. 0.3333 shows "0.333" and 12.345 shows
                // "12.3".
                StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("firerate"), _weaponUpgradeDef.UI_FireRate.ToString("G3"), _localizationData.Get("seconds_short"));
                _fireRate.SetText(StringCache.builder);
                _tooltips[2].SetupTooltip(Tooltip.TipType.FirerateParameter);
            }
            else if (_beams.Contains(_weaponUpgradeDef.ItemId))
            {
                StringCache.builder.Append(_localizationData.Get("beam"));
                _fireRate.SetText(StringCache.builder);
                _tooltips[2].SetupTooltip(Tooltip.TipType.FirerateBeamParameter);
            }
            else
            {
                Debug.LogError($"Can't set firerate for {_weaponUpgradeDef.ItemId}");
            }

            StringCache.builder.Length = 0;

            // The special block is shown first and hidden in the last branch, so only SoloGun,
            // RailGun, Seeker and FlameRed display it, each with its own label, icon and tooltip
            // over the same UI_Special value.
            UIExtensions.SetActive(_specialGO, true);
            if (_weaponUpgradeDef.ItemId == "SoloGun" || _weaponUpgradeDef.ItemId == "RailGun")
            {
                StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("Impulse"), _weaponUpgradeDef.UI_Special.ToString("G3"), string.Empty);
                _special.SetText(StringCache.builder);
                _specialIcon.sprite = _spriteDatabase.GetSprite("icon_param_impulse");
                _tooltips[3].SetupTooltip(Tooltip.TipType.ImpulseParameter);
            }
            else if (_weaponUpgradeDef.ItemId == "Seeker")
            {
                StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("blast_radius"), _weaponUpgradeDef.UI_Special.ToString("G3"), _localizationData.Get("meters_short"));
                _special.SetText(StringCache.builder);
                _specialIcon.sprite = _spriteDatabase.GetSprite("icon_param_burstradius");
                _tooltips[3].SetupTooltip(Tooltip.TipType.BlastRadiusParameter);
            }
            else if (_weaponUpgradeDef.ItemId == "FlameRed")
            {
                StringCache.builder.ConcatFormat(_parameterFormat, _localizationData.Get("burn_damage"), _weaponUpgradeDef.UI_Special.ToString("G3"), string.Empty);
                _special.SetText(StringCache.builder);
                _specialIcon.sprite = _spriteDatabase.GetSprite("icon_param_burndamage");
                _tooltips[3].SetupTooltip(Tooltip.TipType.BurnDamageParameter);
            }
            else
            {
                UIExtensions.SetActive(_specialGO, false);
            }
        }
    }
}
