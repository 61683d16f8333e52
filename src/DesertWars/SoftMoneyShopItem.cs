/*
 * Shop item for soft-currency packs, built on MoneyShopItem. It marks itself as the soft category,
 * reads its free status from the definition, shows the price with a currency sprite and asks for
 * confirmation before sending the soft-pack purchase.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using TMPro;
using UnityDI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DesertWars
{
    public class SoftMoneyShopItem : MoneyShopItem
    {
        void Awake()
        {
            base.Awake();
            // Set after base.Awake so this value replaces the base one.
            _moneyType = FreeStuffModule.CooldownTypes.Soft;
        }

        protected override bool IsItemFree()
        {
            return (_def as SoftMoneyShopItemDef).IsFree;
        }

        protected override void SetupPaidItem()
        {
            string coin = (_def as SoftMoneyShopItemDef).PriceType == MoneyType.Soft ? "money_soft" : "money_hard";
            StringCache.builder.Length = 0;
            // Shows the cost followed by a sprite tag chosen by PriceType.
            StringCache.builder.ConcatFormat("{0} <sprite name={1}>", (_def as SoftMoneyShopItemDef).PriceCost, coin);

            Price.text = StringCache.builder.ToString();

            _blocker.SetActiveFast(false);
            _btn.onClick.AddListener(OnClickBuy);
        }

        public override void OnClickBuy()
        {
            _dialogUtils = ContainerHolder.Container.Resolve<DialogUtils>();

            StringCache.builder.Length = 0;
            // The description reads amount, optional bonus and total; for example, Amount 1000 and
            // FreeAmount 200 give 1000, +200 and (1200).
            StringCache.builder.ConcatFormat("<sprite name=money_soft>{0}", _def.Amount);
            if (_def.FreeAmount>0)
            {
                StringCache.builder.ConcatFormat("<color=#FCCA4AFF><b>+{0}</color>", _def.FreeAmount);
            }
            StringCache.builder.ConcatFormat("<color=#ffffff><b>({0})</b></color>", _def.Amount + _def.FreeAmount);

            _dialogUtils.ConfirmIngamePurchase(
                StringCache.builder.ToString(),
                Price.text,
                delegate { SharedLogicCommand.MoneyModule.BuySoftPack(_def.Id); });
        }
    }
}
