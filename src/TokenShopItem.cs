/*
 * Shows one daily-deal slot of the token shop and buys it. The owner sets slotId before activating
 * the object; OnEnable then subscribes to shop refreshes and calls Refresh. Refresh reads the
 * slot, looks up its deal definition and, through SetDef, fills in price, amount, level, token
 * progress and rarity styling. Buy asks for confirmation, sends the purchase for the slot and
 * reports analytics before and after.
 */
using Common.Logging;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.Utils;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public class TokenShopItem : MonoBehaviour
{
    #region Injections
    [Inject]
    private TokenShopModule _tokenShopModule;
    [Inject]
    private CarsModule _carsModule;
    [Inject]
    private WeaponsModule _weaponsModule;
    [Inject]
    private MoneyModule _moneyModule;
    [Inject]
    private LordaraLib.SharedLogic.Definitions _defs;
    [Inject]
    private SpritesDatabase _spritesDatabase;
    [Inject]
    private LocalizationData _loc;
    [Inject]
    private DialogUtils _dialogUtils;
    [Inject]
    private Rarity _rarity;
    [Inject]
    private ILog _log;
    
    [Inject] private GameStatisticsModule _gameStatisticsModule;
    
    [Inject] private DesertWarsQuestsModule _questModule;
    #endregion

    #region Fields
    // UI
    [SerializeField]
    private TMP_Text _amount;
    [SerializeField]
    private TMP_Text _price;
    [SerializeField]
    private TMP_Text _level;
    [SerializeField]
    private GameObject _bought;
    [SerializeField]
    private SpriteImage _itemIcon;
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private SpriteImage _glow;
    [SerializeField]
    private TMP_Text _tokenCount;
    [SerializeField]
    private Slider _slider;
    [SerializeField]
    private GameObject _upgradable;
    [SerializeField]
    private TMP_Text _rarityType;


    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private GameObject _lockObject;

    [SerializeField]
    private Selectable _button;
    
    // Data
    public int slotId;
    /// <summary>
    /// Copies taken from the shared StringCache builder, which is cleared and reused; Buy uses
    /// _titleText, _amountText and _priceText again in its dialog.
    /// </summary>
    private string _titleText;
    private string _amountText;
    private string _priceText;
    
    /// <summary>
    /// Id of the deal definition shown last; RetryItemPurchase in the shop screen matches slots on
    /// it.
    /// </summary>
    public string itemId = string.Empty;

    #endregion

    #region Unity
    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
    }

    private void OnEnable()
    {
        _tokenShopModule.OnTokenShopRefreshed.Subscribe(Refresh);

        Refresh();
    }

    private void OnDisable()
    {
        _tokenShopModule.OnTokenShopRefreshed.Unsubscribe(Refresh);
    }
    #endregion

    #region Main Methods
    /// <summary>
    /// The dictionary lookup throws if the slot names a definition id that is missing.
    /// </summary>
    public void Refresh()
    {
        TokenShopSlot item = _tokenShopModule.GetItemInSlot(slotId);
        SetDef(_defs.TokenShopItemDefDict[item.ItemDefId]);
    }

    private void SetDef(TokenShopItemDef itemDef)
    {
        itemId = itemDef.Id;

        StringCache.builder.Length = 0;
        _amountText = StringCache.builder.ConcatFormat("x{0}", itemDef.Amount).ToString();
        _amount.SetText(_amountText);

        string coin = itemDef.Currency == MoneyType.Soft ? "money_soft" : "money_hard";
        StringCache.builder.Length = 0;
        _priceText = StringCache.builder.ConcatFormat("{0} <sprite name={1}>", itemDef.Price, coin).ToString();
        _price.SetText(_priceText);

        string name = string.Empty;
        string type = string.Empty;
        string iconId = string.Empty;
        LootboxContentDescription rarity;

        // Ids found among the car definitions are treated as cars; any other id is looked up as a
        // weapon and must exist there.
        if (_defs.CarDefDict.ContainsKey(itemDef.ItemId))
        {
            CarDef cd = _defs.CarDefDict[itemDef.ItemId];
            name = cd.Name;
            rarity = _rarity.GetRarity(cd.Rarity);
            type = rarity.Car;
            iconId = cd.Icon;

            CarUpgradeDef upgradeDef = _carsModule.GetNextOrLastUpgrade(cd.Id);
            // The level shown is the next-or-last upgrade level plus one.
            _level.SetText(StringCache.ToStringFast(upgradeDef.Level + 1));

            StringCache.builder.Length = 0;
            _tokenCount.SetText(StringCache.builder.ConcatFormat("{0}/{1}", _moneyModule.Tokens(itemDef.ItemId),
                upgradeDef.TokenPrice));

            // Progress is owned tokens divided by the upgrade price; for example, 30 of 50 gives
            // 0.6. At 1.0 or more, the upgradable marker appears.
            _slider.value = _moneyModule.Tokens(itemDef.ItemId) * 1.0f / upgradeDef.TokenPrice;
            _upgradable.SetActive(_slider.value >= 1.0f);
        }
        else
        {
            WeaponDef wd = _defs.WeaponDefDict[itemDef.ItemId];
            name = wd.Name;
            rarity = _rarity.GetRarity(wd.Rarity);
            type = rarity.Weapon;
            iconId = wd.Icon;
            WeaponUpgradeDef upgradeDef = _weaponsModule.GetNextOrLastUpgrade(itemDef.ItemId);
            _level.SetText(StringCache.ToStringFast(upgradeDef.Level + 1));

            StringCache.builder.Length = 0;
            _tokenCount.SetText(StringCache.builder.ConcatFormat("{0}/{1}", _moneyModule.Tokens(itemDef.ItemId),
                upgradeDef.TokenPrice));

            _slider.value = _moneyModule.Tokens(itemDef.ItemId) * 1.0f / upgradeDef.TokenPrice;
            _upgradable.SetActive(_slider.value >= 1.0f);
        }

        Sprite sprite = _spritesDatabase.GetSprite(iconId);
        _itemIcon.sprite = sprite;

        var color = rarity.Color;
        // Multiplying a Color also scales its alpha, so alpha is reset to 1 for the darker label
        // color; the glow keeps the rarity color at 0.6 alpha.
        var highlightColor = rarity.Color * 0.75f;
        highlightColor.a = 1f;

        color.a = 0.6f;
        _glow.color = color;

        StringCache.builder.Length = 0;
        // The color tag is left open here; Buy closes it with the leading </color> in its dialog
        // text.
        StringCache.builder.ConcatFormat("<color=#{0}>{1}", ColorUnitls.ColorToHex(rarity.Color), _loc.Get(name));
        _titleText = StringCache.builder.ToString();
        _title.SetText(_titleText);
        
        StringCache.builder.Length = 0;
        StringCache.builder.ConcatFormat("<color=#{0}>{1}", ColorUnitls.ColorToHex(highlightColor), _loc.Get(type));
        _rarityType.SetText(StringCache.builder);
        

        // The slot is read again for its bought state: a bought slot hides the price, shows the
        // bought marker and disables the button.
        TokenShopSlot slot = _tokenShopModule.GetItemInSlot(slotId);

        _price.gameObject.SetActive(!slot.IsBought);
        _bought.SetActive(slot.IsBought);
        _button.interactable = !slot.IsBought;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Does nothing for a slot that is already bought. Otherwise it reports the click with
    /// PremiumShopScreen.CameFrom, then opens a confirmation whose text is the colored title
    /// followed by the amount in white bold.
    /// </summary>
    public void Buy()
    {
        if (_tokenShopModule.GetItemInSlot(slotId).IsBought == false)
        {
            // FARA-4338 deals1 analytics
            GameStatistics.OnShopItemClick(itemId, PremiumShopScreen.CameFrom, _gameStatisticsModule.GetTotalSessions());
            
            StringCache.builder.Length = 0;
            StringCache.builder.ConcatFormat(
                "{0} </color><color=#ffffff><b>({1})</b></color>",
                _titleText,
                _amountText);
                
            _dialogUtils.ConfirmIngamePurchase(
                StringCache.builder.ToString(),
                _priceText,
                delegate
                {
                    // Runs only when the player confirms. The purchase command is sent first, then
                    // the purchase is reported with the step_8 unlock flag and the session count.
                    SharedLogicCommand.TokenShopModule.BuyCardInSlot(slotId);
                    
                    // FARA-4338 deals2 analytics
                    var open = _questModule.IsCareerStepUnlocked("step_8");
                    GameStatistics.OnDailyDealPurchased(itemId, open, _gameStatisticsModule.GetTotalSessions());
                });
        }
    }
    #endregion
}
