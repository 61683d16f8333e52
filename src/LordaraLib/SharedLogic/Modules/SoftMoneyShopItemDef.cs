using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A pack of soft money bought with PriceCost of PriceType money.
    [Serializable]
    public class SoftMoneyShopItemDef : BankCardsDef
    {
        public bool IsFree;
        public MoneyType PriceType;
        public int PriceCost;
    }
}
