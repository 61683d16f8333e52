/*
 * Popup for one package offer showing its name, discount, store price, reward grid and countdown.
 * Buy passes the bank id to the purchaser, and while the popup is enabled any purchase event from
 * the shop module closes it. SetOffer fills the reused reward list and grows a pool of reward
 * items cloned from the prefab; the pool never shrinks, and surplus items are hidden. Update hides
 * the timer after expiry and resizes the background to fit the grid.
 */
using System.Collections.Generic;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

public partial class PackageOfferPopup : MonoBehaviour
{
    [Inject] private PremiumShopModule _shopModule;
    [Inject] private Gui _gui;
    [Inject] private LordaraLib.SharedLogic.Definitions _defs;
    [Inject] private OffersModule _offersModule;
    [Inject] private LocalizationData _loc;
    [Inject] private Purchaser _purchaser;
    [Inject] private SharedTime _sharedTime;

    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _buyButton;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _discount;
    [SerializeField] private TextMeshProUGUI _price;
    [SerializeField] private TextMeshProUGUI _timer;
    [SerializeField] private ChestRewardItem _rewardItemPrefab;
    [SerializeField] private RectTransform _background;
    [SerializeField] private GridLayoutGroup _grid;

    private OfferState _offer;
    private OfferDef _offerDef;
    private readonly List<ChestsRewardDef> _rewards = new List<ChestsRewardDef>();
    private readonly List<ChestRewardItem> _rewardItems = new List<ChestRewardItem>();

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        _closeButton.onClick.AddListener(Close);
        _buyButton.onClick.AddListener(BuyOffer);
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable limits Close to the popup while
        // it is active.
        _shopModule.OnPurchase.Subscribe(Close);
    }

    void OnDisable()
    {
        _shopModule.OnPurchase.Unsubscribe(Close);
    }

    private void Close()
    {
        _gui.Hide(gameObject);
    }

    public void SetOffer(OfferState offer)
    {
        ContainerHolder.Container.BuildUp(this);
        _offer = offer;
        _offerDef = _defs.OfferDefDict[offer.OfferId];
        // The offers module writes the rewards into the reused _rewards list.
        _offersModule.GetRewards(_offerDef, _rewards);

        _name.text = _loc.Get(_offerDef.Name);

        StringCache.builder.Length = 0;
        // For example, a discount of 30 becomes "<size=28>30%</size>", which is inserted into the
        // localized VarSale template.
        _discount.SetText(StringCache.builder.ConcatFormat(_loc.Get("VarSale"), string.Format("<size=28>{0}%</size>", _offerDef.Discount)));

        StringCache.builder.Length = 0;
        // The price string is split on its first space into two parts, the first colored; a price
        // string with no space is shown whole, colored.
        var price = _purchaser.GetPriceString(_offerDef.BankId, 1).Split(' ');
        _price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color> {1}", price[0], price.Length > 1 ? price[1] : string.Empty));

        // Only the shortfall is cloned: 5 rewards and 3 existing items add 2 clones, and a zero or
        // negative difference adds none.
        for (int i = 0, count = _rewards.Count - _rewardItems.Count; i < count; ++i)
        {
            ChestRewardItem rewardItem = Instantiate(_rewardItemPrefab, _rewardItemPrefab.transform.parent);
            rewardItem.transform.localScale = Vector3.one;
            _rewardItems.Add(rewardItem);
        }

        // Hides the whole pool first, then shows and fills only the first _rewards.Count items.
        for (int i = 0; i < _rewardItems.Count; ++i)
        {
            _rewardItems[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < _rewards.Count; ++i)
        {
            _rewardItems[i].gameObject.SetActive(true);
            _rewardItems[i].UpdateReward(_rewards[i]);
        }
    }

    private void Update()
    {
        var timeLeft = _offersModule.RemainTime(_offer, _sharedTime.Now);
        // The timer hides at zero or below, but its text is still updated each frame.
        _timer.gameObject.SetActiveFast(timeLeft.Ticks > 0);
        _timer.SetText(timeLeft.FormatTime(_loc));

        var size = _background.sizeDelta;
        // Width is the grid width plus 150, with a minimum of 900. A 600-wide grid gives 900; a
        // 1000-wide grid gives 1150.
        size.x = ((RectTransform)_grid.transform).sizeDelta.x + 150;
        if (size.x < 900)
            size.x = 900;
        // Without the timer, the background's height delta is 65 units smaller.
        size.y = _timer.gameObject.activeSelf ? -380 : -445;
        _background.sizeDelta = size;
    }

    private void BuyOffer()
    {
        _purchaser.BuyProductID(_offerDef.BankId);
    }
}
