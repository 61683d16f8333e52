/*
 * Fills one reward tile from a ChestsRewardDef. UpdateReward hides every icon, then takes the
 * branch for the def's ItemType ("ingame", "real" or "tokens"). That branch shows the matching
 * icon, tints the frame images, writes the amount and name texts and sets TooltipType, plus
 * ItemDef for tokens. The DI-marked services are injected once by Initialize, which Awake calls,
 * so UpdateReward and ShowUpgradeScreen depend on that having run. UpdateReward stores the def,
 * and ShowUpgradeScreen later reads it to open the upgrade screen for the car or weapon a token
 * reward points to.
 */
using System.Linq;
using System.Text;
using LordaraLib.SharedLogic;
using LordaraLib.UI;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using Image = UnityEngine.UI.Image;

namespace DesertWars
{
    public partial class ChestRewardItem : MonoBehaviour
    {
        /// <summary>
        /// When true, every reward kind writes its amount as "+N"; otherwise currency amounts get
        /// an inline TextMeshPro sprite tag in front and token amounts are written as "xN".
        /// </summary>
        [SerializeField] private bool ChestReward = false;

        /// <summary>
        /// Filled, like the other DI-marked fields, by ContainerHolder.Container.BuildUp in
        /// Initialize, and null until that runs.
        /// </summary>
        [DI(Strategy.Singleton)]
        protected Definitions _definitions = null;

        private Animator animator;
        /// <summary>
        /// Last def passed to UpdateReward; ShowUpgradeScreen reads it, so UpdateReward has to be
        /// called first.
        /// </summary>
        private ChestsRewardDef _def;
        /// <summary>
        /// Reused for every text this tile writes, so it is cleared before each new string is
        /// built.
        /// </summary>
        private readonly StringBuilder _stringBuilder = new StringBuilder();

        [SerializeField] private SpritesDatabase _spritesDatabase = null;

        [SerializeField] private Image _carTokenIcon = null;
        [SerializeField] private Image _weaponTokenIcon = null;

        [SerializeField] private TextMeshProUGUI _name = null;
        [SerializeField] private TextMeshProUGUI _amount = null;

        [SerializeField] private Image _border = null;
        [SerializeField] private Image _blur = null;
        [SerializeField] private Image _overlay = null;
        [SerializeField] private Image _headerLine = null;
        [SerializeField] private Image _glow = null;

        [SerializeField] private Image _softIcon = null;
        [SerializeField] private Image _hardIcon = null;

        [SerializeField] private Image _infoMarker = null;
        [SerializeField] protected GameObject _upgrade = null;

        /// <summary>
        /// Optional pair: the currency branches hide _partsIcon and move this text's x to 0, while
        /// the token branch shows the icon and leaves the text position as it is.
        /// </summary>
        [SerializeField] private RectTransform _partsIconParentText;
        [SerializeField] private Image _partsIcon;

        [DI(Strategy.Singleton)]
        protected Rarity _rarity = null;

        [DI(Strategy.Singleton)] 
        protected LocalizationData _localizationData = null;
        
        [DI(Strategy.Singleton)]
        private Gui _gui = null;
        
        [DI(Strategy.Singleton)]
        protected CarsModule _carsModule = null;
        
        [DI(Strategy.Singleton)]
        protected WeaponsModule _weaponsModule = null;
        
        [DI(Strategy.Singleton)]
        protected MoneyModule _moneyModule = null;

        /// <summary>
        /// Set by Initialize so later calls return at once instead of injecting and looking up the
        /// Animator again.
        /// </summary>
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Chosen by UpdateReward from the reward kind; an ItemType that matches no branch leaves
        /// the previous value.
        /// </summary>
        public Tooltip.TipType TooltipType { get; private set; }

        /// <summary>
        /// Car or weapon definition resolved for token rewards; currency rewards leave whatever
        /// value was there before.
        /// </summary>
        public BaseItem ItemDef { get; private set; }

        protected virtual void Awake()
        {
            Initialize();
        }

        protected void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            ContainerHolder.Container.BuildUp(this);

            // Null when the object has no Animator; UpdateReward checks for that before playing.
            animator = GetComponent<Animator>();

            IsInitialized = true;
        }

        /// <summary>
        /// Here upgradable only toggles the optional _upgrade marker; ChestRewardItemFull.Update
        /// recomputes that marker every frame afterwards.
        /// </summary>
        public void UpdateReward(ChestsRewardDef def, bool upgradable = false)
        {
            _def = def;
            // Text from the previous reward is cleared and all icons are hidden, so only the
            // branch below turns one back on; an ItemType outside the three cases leaves every
            // icon hidden and the texts unchanged.
            _stringBuilder.Length = 0;
            _carTokenIcon.gameObject.SetActive(false);
            _weaponTokenIcon.gameObject.SetActive(false);
            _softIcon.gameObject.SetActive(false);

            if (_hardIcon != null)
            {
                _hardIcon.gameObject.SetActive(false);
            }

            if (_infoMarker != null)
            {
                // The info marker shows only for token rewards, the only kind ShowUpgradeScreen
                // acts on.
                _infoMarker.enabled = _def.ItemType == "tokens";
            }

            if (_upgrade != null)
            {
                _upgrade.SetActiveFast(upgradable);
            }

            switch (def.ItemType)
            {
                case "ingame":
                {
                    _softIcon.gameObject.SetActive(true);

                    if (_partsIconParentText != null && _partsIcon != null)
                    {
                        _partsIcon.gameObject.SetActive(false);
                        // Zeroes the text's anchored x while keeping y, so the text sits without
                        // the hidden parts icon beside it.
                        _partsIconParentText.anchoredPosition = new Vector2(0.0f, _partsIconParentText.anchoredPosition.y);
                    }
                    
                    // Adds 85% white to the rarity-1 color to wash it toward white, and applies
                    // that one tint to the border, blur, overlay and header line.
                    var color = _rarity.GetRarity(1).Color + 0.85f * Color.white;
                    _border.color = color;
                    _blur.color = color;
                    _overlay.color = color;
                    if (_headerLine != null)
                        _headerLine.color = color;

                    if (ChestReward)
                        _stringBuilder.ConcatFormat("+{0}", def.Amount);
                    else
                        _stringBuilder.ConcatFormat("<sprite name=money_soft> {0}", def.Amount);
                    _amount.SetText(_stringBuilder);
                    _glow.enabled = false;
                    TooltipType = Tooltip.TipType.SoftMoney;

                    if (_name != null)
                    {
                        // The builder still holds the amount string, so it is cleared before the
                        // two-line name (a size-20 label, then the currency title) is built.
                        _stringBuilder.Length = 0;
                        _name.SetText(_stringBuilder.ConcatFormat("<size=20>{0}</size>\n{1}",
                            _localizationData.Get("resource"), _localizationData.Get("bank_inapp")));
                    }

                    break;
                }

                case "real":
                {
                    _hardIcon.gameObject.SetActive(true);

                    if (_partsIconParentText != null && _partsIcon != null)
                    {
                        _partsIcon.gameObject.SetActive(false);
                        _partsIconParentText.anchoredPosition = new Vector2(0.0f, _partsIconParentText.anchoredPosition.y);
                    }

                    // Same scheme as the soft-currency branch, but blends the rarity-2 color with
                    // 60% white.
                    var color = _rarity.GetRarity(2).Color + 0.6f * Color.white;
                    _border.color = color;
                    _blur.color = color;
                    _overlay.color = color;
                    if (_headerLine != null)
                        _headerLine.color = color;

                    if (ChestReward)
                        _stringBuilder.ConcatFormat("+{0}", def.Amount);
                    else
                        _stringBuilder.ConcatFormat("<sprite name=money_hard> {0}", def.Amount);
                    _amount.SetText(_stringBuilder);
                    _glow.enabled = false;
                    TooltipType = Tooltip.TipType.HardMoney;

                    if (_name != null)
                    {
                        _stringBuilder.Length = 0;
                        _name.SetText(_stringBuilder.ConcatFormat("<size=20>{0}</size>\n{1}",
                            _localizationData.Get("resource"), _localizationData.Get("bank_real")));
                    }

                    break;
                }

                case "tokens":
                {
                    if (_partsIcon != null)
                    {
                        _partsIcon.gameObject.SetActive(true);
                    }

                    // Looks the id up among cars first and falls back to weapons; which one
                    // matches decides the icon and the tooltip type.
                    ItemDef = _definitions.CarDefs.FirstOrDefault(c => c.Id == def.ItemId);
                    if (ItemDef == null)
                    {
                        ItemDef = _definitions.WeaponDefs.FirstOrDefault(w => w.Id == def.ItemId);
                        var weaponSprite = _spritesDatabase.GetSprite(ItemDef.Icon);
                        _weaponTokenIcon.gameObject.SetActive(true);
                        _weaponTokenIcon.sprite = weaponSprite;

                        TooltipType = Tooltip.TipType.WeaponToken;
                    }
                    else
                    {
                        var sprite = _spritesDatabase.GetSprite(ItemDef.Icon);

                        _carTokenIcon.gameObject.SetActive(true);
                        _carTokenIcon.sprite = sprite;

                        TooltipType = Tooltip.TipType.CarToken;
                    }

                    // Glow appears only for items whose rarity is above 0.
                    _glow.enabled = ItemDef.Rarity > 0;

                    var rarityColor = _rarity.GetRarity(ItemDef.Rarity).Color;
                    _border.color = rarityColor;
                    _overlay.color = rarityColor;
                    _carTokenIcon.color = rarityColor;

                    if (_headerLine != null)
                        _headerLine.color = rarityColor;

                    // Color is a struct, so setting this copy's alpha to 0.6 affects only blur and
                    // glow; the border, overlay, icon and header line keep the full-alpha color
                    // assigned above.
                    rarityColor.a = 0.6f;
                    _blur.color = rarityColor;
                    _glow.color = rarityColor;

                    if (ChestReward)
                        _stringBuilder.ConcatFormat("+{0}", def.Amount);
                    else
                        _stringBuilder.ConcatFormat("x{0}", def.Amount);
                    _amount.SetText(_stringBuilder);
                    if (_name != null)
                    {
                        _stringBuilder.Length = 0;
                        // The second name line is localized directly from the item id.
                        _name.SetText(_stringBuilder.ConcatFormat("<size=20>{0}</size>\n{1}",
                            _localizationData.Get("parts"), _localizationData.Get(_def.ItemId)));
                    }

                    break;
                }
            }

            if (animator != null)
            {
                // Restarts the state at normalized time 0 on layer 0, so each refresh replays the
                // animation from the start.
                animator.Play("small_reward_anim", 0, 0);
            }

            // The overlay is tinted in each branch above but is left disabled here in every case.
            _overlay.enabled = false;
        }

        /// <summary>
        /// Acts only on token rewards and uses the def stored by the last UpdateReward call.
        /// </summary>
        public void ShowUpgradeScreen()
        {
            if (_def.ItemType != "tokens")
            {
                return;
            }

            // Same car-then-weapon resolution as UpdateReward, refreshing ItemDef along the way.
            ItemDef = _definitions.CarDefs.FirstOrDefault(c => c.Id == _def.ItemId);
            if (ItemDef == null)
            {
                ItemDef = _definitions.WeaponDefs.FirstOrDefault(w => w.Id == _def.ItemId);
                
                // Wraps the weapons module's upgrade record in UpgradeInfo and passes it to the
                // newly shown UpgradeScreen, together with every weapon upgrade def.
                WeaponUpgradeDef upgradeWeapon = _weaponsModule.GetNextOrLastUpgrade(_def.ItemId);
                UpgradeScreen upgradeScreen = _gui.Show<UpgradeScreen>(GuiScreenType.UpgradeScreen, false);
                upgradeScreen.ShowUpgrade(new UpgradeInfo(upgradeWeapon), _definitions.WeaponUpgradeDefs);
            }
            else
            {
                // Mirrors the weapon path, using the cars module and the car upgrade defs.
                CarUpgradeDef upgradeCar = _carsModule.GetNextOrLastUpgrade(_def.ItemId);
                UpgradeScreen upgradeScreen = _gui.Show<UpgradeScreen>(GuiScreenType.UpgradeScreen, false);
                upgradeScreen.ShowUpgrade(new UpgradeInfo(upgradeCar), _definitions.CarUpgradeDefs);
            }
        }
    }
}
