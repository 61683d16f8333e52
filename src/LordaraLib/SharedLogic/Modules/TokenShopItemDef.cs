using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A card of the token shop: Amount tokens of the car or weapon ItemId for Price of the money Currency.
    [Serializable]
    public class TokenShopItemDef
    {
        public string Id;
        public int Amount;
        public MoneyType Currency;
        public int Price;
        public string ItemId;
    }
}
