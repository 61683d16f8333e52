/*
 * Runs the offers window: one tab button per current offer, a detail page for the selected offer,
 * live countdowns, and buying or claiming. Offers are added at Awake and whenever OffersModule
 * raises OnAddedOffer. Each one is a clone of the template for its type, registered in the
 * inherited tabs and _buttons lists. The stored _currentOffersFilter decides which buttons show;
 * ShowOffersFilteredBy replaces it, while purchases and the per-frame Update reapply it. Selecting
 * a button fills the shared name, discount and price fields and sets _offerDef, which BuyOffer
 * acts on, so an offer must be selected before buying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class OfferScreen : TabPanel
    {
        [Inject] private OffersModule _offersModule;
        [Inject] private DesertWarsChestModule _chestModule;
        [Inject] private ChestAnimator _chestAnimator;
        [Inject] private LordaraLib.SharedLogic.Definitions _defs;
        [Inject] private LocalizationData _loc;
        [Inject] private SpritesDatabase _spritesDatabase;
        [Inject] private Purchaser _purchaser;
        [Inject] private SharedTime _sharedTime;

        [SerializeField] private OfferItem _eliteItem;
        [SerializeField] private OfferItem _christmasItem;
        [SerializeField] private OfferItem _regularItem;
        [SerializeField] private Scrollbar _scrollBar;
        [SerializeField] private ScrollRect _scrollView;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _discount;
        [SerializeField] private TextMeshProUGUI _price;

        private OfferDef _offerDef;

        /// <summary>
        /// Reused buffer that OffersModule.GetRewards fills for the selected offer.
        /// </summary>
        private List<ChestsRewardDef> _rewards = new List<ChestsRewardDef>(5);

        private List<OfferItem> _offerItems = new List<OfferItem>();

        private Func<OfferItem, bool> _currentOffersFilter;

        /// <summary>
        /// Capacity and maximum capacity are both 64, so appending a timer text longer than 64
        /// characters throws ArgumentOutOfRangeException.
        /// </summary>
        private StringBuilder _stringBuilder = new StringBuilder(64, 64);

        private TimeSpan timeLeft;

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _offersModule.OnAddedOffer.Subscribe(OnAddedOffer);
            _offersModule.OnBuyOffer.Subscribe(OnOfferPurchased);
            _loc.OnChangeLocale += UpdateLocalizationTexts;
            // Items for offers that are already current are built before the filter is assigned.
            // The filter only matters once Update or a filter call runs.
            foreach (OfferState currentOffer in _offersModule.GetCurrentOffersList())
            {
                AddOfferItem(currentOffer);
            }
            // The default filter passes every offer the module reports as available.
            _currentOffersFilter = x => _offersModule.IsOfferAvailable(x.Definition.Id);
        }

        private void UpdateLocalizationTexts()
        {
            _offerItems.ForEach(delegate (OfferItem x)
            {
                // Only the button titles are relocalized. The detail page name is set again on the
                // next selection.
                SetOfferLocalizedName(x.Title, x.Definition);
            });
        }

        private void OnDestroy()
        {
            _offersModule.OnBuyOffer.Unsubscribe(OnOfferPurchased);
            _offersModule.OnAddedOffer.Unsubscribe(OnAddedOffer);
            _loc.OnChangeLocale -= UpdateLocalizationTexts;
        }

        private void OnAddedOffer(OfferState offer)
        {
            AddOfferItem(offer);
        }

        private void AddOfferItem(OfferState offer)
        {
            OfferDef offerDef = _defs.OfferDefDict[offer.OfferId];
            OfferItem newItem = SpawnOfferItemOfType(offerDef.OfferType);
            newItem.ApplyDefinitionToItem(offerDef, _spritesDatabase.GetSprite(offerDef.ButtonIcon));
            // The handler captures this item, so each button selects its own offer.
            newItem.Button.OnClickEvent = delegate
            {
                SelectOfferPack(newItem);
            };
            SetOfferLocalizedName(newItem.Title, offerDef);
            _offerItems.Add(newItem);
            tabs.Add(newItem.Tab);
            _buttons.Add(newItem.Button);
        }

        private void OnOfferPurchased(OfferDef def, List<ChestsRewardDef> rewards)
        {
            if (def.OfferType == OfferType.Christmas)
            {
                _gui.Close(gameObject);
                _chestAnimator.ShowChest(ChestType.Gift, _chestModule.GetChestByTag("chest_gift_event"), rewards);
            }
            // Reapplies the current filter so visibility follows the availability the module
            // reports after the purchase. Then the first visible offer is selected, or the window
            // hides when none is left.
            FilterOffersAndUpdateScrollView(_currentOffersFilter);
            if (IsAnyOfferItemActive())
            {
                SelectFirstActiveItem();
            }
            else
            {
                CloseOffersWindow();
            }
        }

        private bool IsAnyOfferItemActive()
        {
            return _offerItems.Any(x => x.IsActive);
        }

        private void SelectFirstActiveItem()
        {
            OfferItem offerItem = _offerItems.FirstOrDefault(x => x.IsActive);
            if (offerItem != null)
            {
                MoveToTopAndSelect(offerItem);
            }
        }

        private void MoveToTopAndSelect(OfferItem offerItem)
        {
            // Moving the item to the first sibling puts it first in the list layout, and the
            // scrollbar is set to 1 at the same time.
            offerItem.transform.SetAsFirstSibling();
            _scrollBar.value = 1f;
            SelectOfferPack(offerItem);
        }

        private void CloseOffersWindow()
        {
            _gui.Hide(gameObject, false);
        }

        private OfferItem SpawnOfferItemOfType(OfferType type)
        {
            OfferItem offerItem;
            switch (type)
            {
                case OfferType.Elite:
                    offerItem = _eliteItem;
                    break;
                case OfferType.Christmas:
                    offerItem = _christmasItem;
                    break;
                default:
                    offerItem = _regularItem;
                    break;
            }
            // Each offer gets its own clone; the template itself is not added to the item, tab or
            // button lists.
            return offerItem.Clone();
        }

        public void ShowOffersFilteredBy(OfferType offerType)
        {
            // Only car and car-weapon requests narrow the list to that type. Any other type shows
            // every available offer.
            if (offerType == OfferType.Car || offerType == OfferType.CarWeapon)
            {
                ShowGarageItemOffers(offerType);
            }
            else
            {
                ShowAllOfferTypes();
            }
            if (IsAnyOfferItemActive())
            {
                SelectFirstActiveItem();
            }
            else
            {
                CloseOffersWindow();
            }
        }

        private void ShowAllOfferTypes()
        {
            _currentOffersFilter = x => _offersModule.IsOfferAvailable(x.Definition.Id);
            FilterOffersAndUpdateScrollView(_currentOffersFilter);
        }

        /// <summary>
        /// The filter passed in is the one applied, not the field.
        /// </summary>
        private void FilterOffersAndUpdateScrollView(Func<OfferItem, bool> offersFilter)
        {
            int shownCount = 0;
            foreach (OfferItem offerItem in _offerItems)
            {
                // Show and Hide keep IsActive in step with visibility, and IsAnyOfferItemActive
                // and SelectFirstActiveItem read that flag.
                if (offersFilter(offerItem))
                {
                    offerItem.Show();
                    shownCount++;
                }
                else
                {
                    offerItem.Hide();
                }
            }
            UpdateScrollByItemsCount(shownCount);
        }

        private void ShowGarageItemOffers(OfferType type)
        {
            // The type is captured, so the stored filter keeps narrowing to it until another
            // filter replaces it.
            _currentOffersFilter = x => _offersModule.IsOfferAvailable(x.Definition.Id) && x.Definition.OfferType == type;
            FilterOffersAndUpdateScrollView(_currentOffersFilter);
        }

        private void SelectOfferPack(OfferItem offerItem)
        {
            SetupOfferTabPage(offerItem);
            ShowTab(offerItem.Tab);
        }

        private void SetupOfferTabPage(OfferItem offerItem)
        {
            _offerDef = offerItem.Definition;
            // Rewards are loaded into the shared list, then laid out on the clicked item's reward
            // rows.
            _offersModule.GetRewards(_offerDef, _rewards);
            offerItem.SetupRewardItems(_rewards);
            SetOfferLocalizedName(_name, _offerDef);
            // StringCache.builder is a shared builder, so it is cleared before each formatted
            // text.
            StringCache.builder.Length = 0;
            // The discount is wrapped in a size tag and inserted into the localized format; a
            // Discount of 30 gives <size=28>30%</size>.
            _discount.SetText(StringCache.builder.ConcatFormat(_loc.Get("VarSale"), $"<size=28>{_offerDef.Discount}%</size>"));
            StringCache.builder.Length = 0;
            if (!_offerDef.IsFree)
            {
                // The price string is split at the first space; element 0 is colored and element 1
                // printed after it, or nothing when the price string holds no space.
                string[] priceParts = _purchaser.GetPriceString(_offerDef.BankId, 1m).Split(' ');
                _price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color> {1}", priceParts[0], priceParts.Length > 1 ? priceParts[1] : string.Empty));
            }
            else
            {
                // Free offers show the localized claim label instead of a price.
                _price.SetText(_loc.Get("Claim"));
            }
        }

        private void SetOfferLocalizedName(TextMeshProUGUI name, OfferDef offerDef)
        {
            StringCache.builder.Length = 0;
            string itemName = string.Empty;
            switch (offerDef.OfferType)
            {
                case OfferType.Car:
                    {
                        // Car and car-weapon offer names are format strings that receive the
                        // localized name of the item matched by ItemId. If no definition matches,
                        // itemName stays empty and that is what gets localized.
                        CarDef carDef = _defs.CarDefs.FirstOrDefault(x => x.Id == offerDef.ItemId);
                        if (carDef != null)
                        {
                            itemName = carDef.Name;
                        }
                        name.SetText(StringCache.builder.ConcatFormat(_loc.Get(offerDef.Name), _loc.Get(itemName)));
                        break;
                    }
                case OfferType.CarWeapon:
                    {
                        WeaponDef weaponDef = _defs.WeaponDefs.FirstOrDefault(x => x.Id == offerDef.ItemId);
                        if (weaponDef != null)
                        {
                            itemName = weaponDef.Name;
                        }
                        name.SetText(StringCache.builder.ConcatFormat(_loc.Get(offerDef.Name), _loc.Get(itemName)));
                        break;
                    }
                default:
                    // Other offer types show the localized offer name as it is.
                    name.text = _loc.Get(offerDef.Name);
                    break;
            }
        }

        internal void ShowOfferForItem(string contentId)
        {
            // The first offer whose ItemId matches is used. The list is filtered to its type, then
            // this item is moved to the top and selected, overriding the selection
            // ShowOffersFilteredBy made.
            OfferItem offerItem = _offerItems.FirstOrDefault(x => x.Definition.ItemId == contentId);
            if (offerItem != null)
            {
                ShowOffersFilteredBy(offerItem.Definition.OfferType);
                MoveToTopAndSelect(offerItem);
            }
            else
            {
                Debug.LogError("Cant find offer for item: " + contentId);
            }
        }

        private void Update()
        {
            // Each frame, every offer passing the current filter gets its remaining time from the
            // shared clock. A positive remainder shows the item and writes its countdown. Zero or
            // less sends CloseExpiredOffer, recounts the scroll and falls through to Hide, which
            // is also where items the filter rejects end up.
            int shownCount = 0;
            foreach (OfferItem offerItem in _offerItems)
            {
                if (_currentOffersFilter(offerItem))
                {
                    OfferState currentOffer = _offersModule.GetCurrentOffer(offerItem.Definition.Id);
                    timeLeft = _offersModule.RemainTime(currentOffer, _sharedTime.Now);
                    if (timeLeft.Ticks > 0)
                    {
                        offerItem.Show();
                        _stringBuilder.Length = 0;
                        _stringBuilder.Append(StringCache.FormatTime(timeLeft, _loc));
                        offerItem.UpdateTimer(_stringBuilder);
                        shownCount++;
                        continue;
                    }
                    SharedLogicCommand.DesertWarsOffersModule.CloseExpiredOffer(offerItem.Definition.Id);
                    UpdateScrollByItemsCount(_offerItems.Where(_currentOffersFilter).Count());
                }
                offerItem.Hide();
            }
            // If no offer is left visible after the pass, the window hides.
            if (!IsAnyOfferItemActive())
            {
                CloseOffersWindow();
            }
        }

        private void UpdateScrollByItemsCount(int count)
        {
            Debug.Log("active offers = " + count);
            // Four or fewer visible offers disable scrolling and reset the scrollbar to 1; five or
            // more turn scrolling on.
            if (count <= 4)
            {
                _scrollView.enabled = false;
                _scrollBar.value = 1f;
            }
            else
            {
                _scrollView.enabled = true;
            }
        }

        public void BuyOffer()
        {
            string id = _offerDef.Id;
            // An offer the module no longer reports as available is only logged, and nothing is
            // bought.
            if (!_offersModule.IsOfferAvailable(id))
            {
                Debug.LogError("Something went wrong: Offer not available");
            }
            else if (!_offerDef.IsFree)
            {
                // Paid offers start the store purchase for the offer's bank id and also send
                // AddOfferToShoppingCart. Free offers are claimed directly.
                _purchaser.BuyProductID(_offerDef.BankId);
                SharedLogicCommand.DesertWarsOffersModule.AddOfferToShoppingCart(id);
            }
            else
            {
                SharedLogicCommand.DesertWarsOffersModule.ClaimFreeOffer(id);
            }
        }

        public void CloseOnTapAnywhere()
        {
            _gui.Hide(gameObject, false);
        }
    }
}
