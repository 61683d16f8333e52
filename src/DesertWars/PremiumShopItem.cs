/*
 * Shows a premium subscription pack and starts its purchase. Setting Def stores the pack,
 * refreshes the price, then rebuilds the name, icon, bonus-days label and border. The border takes
 * the rarity-3 colour when the purchaser's active subscription is this pack, and the rarity-0
 * colour otherwise. A buy tap reaches the store only when no subscription is active; otherwise a
 * message box is shown.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;

namespace DesertWars
{
    public class PremiumShopItem : PremiumShopItemBase
    {
        protected override void Awake()
        {
            base.Awake();
            ContainerHolder.Container.BuildUp(this);
        }

        /// <summary>
        /// UpdatePrice runs before UpdateView here, because this UpdateView does not call it.
        /// </summary>
        public PremiumPackDef Def
        {
            set
            {
                _def = value;
                UpdatePrice();
                
                UpdateView();
            }
        }

        protected override void UpdateView()
        {
            if (_def == null)
            {
                return;
            }

            StringCache.builder.Length = 0;
            StringCache.builder.Append("+3 ");
            // The localized n_free text is used as a format with day_genetiv as its argument,
            // after the fixed "+3 " prefix.
            StringCache.builder.ConcatFormat(Localization.Get("n_free"), Localization.Get("day_genetiv"));
            _freeLabel.SetText(StringCache.builder);

            // A Duration of 1 takes the singular word and any other value the plural: Duration 7
            // shows 7 with day_plural.
            string durationString = _def.Duration != 1 ? Localization.Get("day_plural") : Localization.Get("day_nominativ");

            Name.text = string.Format("{0} {1} <br><size=28><color=#FCCA4AFF>PREMIUM</color></size>",
                _def.Duration, durationString);
            Icon.sprite = _spritesDatabase.GetSprite(_def.Icon);
            // The border is reset to the base colour first, so a pack that stops being the active
            // subscription loses its highlight on the next update.
            _border.color = _rarity.GetRarity(0).Color;

            var subscriptionInfo = _purchaser.GetActiveSubscriptionInfo();
            
            if (subscriptionInfo != null && subscriptionInfo.getProductId() == _def.Id)
            {
                _border.color = _rarity.GetRarity(3).Color;
            }
        }

        protected override void UpdatePrice()
        {
            if (_def == null || Price == null)
            {
                return;
            }

            // The price is split the same way as in the money shop: "4.99 USD" shows the coloured
            // amount and the currency, and fewer than two parts show N/A.
            var monetaryString = _purchaser.GetPriceString(_def.Id, 1).Split(" ".ToCharArray());

            StringCache.builder.Length = 0;

            if (monetaryString.Length < 2)
            {
                Price.SetText(StringCache.builder.Append("N/A"));
                return;
            }
    
            Price.SetText(StringCache.builder.ConcatFormat("<color=#74E3E8FF>{0}</color> {1}", monetaryString[0], monetaryString[1]));
        }
        
        /// <summary>
        /// Any active subscription blocks a new purchase. Buying the same pack shows the duplicate
        /// warning, buying a different pack shows the change error, and in both cases nothing is
        /// bought.
        /// </summary>
        public override void OnClickBuy()
        {
            if (!_clickable || Price == null)
            {
                return;
            }
            
            var subscriptionInfo = _purchaser.GetActiveSubscriptionInfo();
            if (subscriptionInfo!=null)
            {
                if (subscriptionInfo.getProductId() == _def.Id)
                {
                    GenericMessageBoxDef message = new GenericMessageBoxDef
                    {
                        Description = Localization.Get("subscription_dublicate_warning"),
                        ButtonALabel = "OK"
                    };
                    GenericMessageBoxScreen.Show(message);
                }
                else
                {
                    GenericMessageBoxDef message = new GenericMessageBoxDef
                    {
                        Description = Localization.Get("subscription_change_error"),
                        ButtonALabel = "OK"
                    };
                    GenericMessageBoxScreen.Show(message);
                }

                return;
            }
            
            _purchaser.BuyProductID(_def.Id);
        }
    }
}
