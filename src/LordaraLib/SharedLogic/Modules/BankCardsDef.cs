using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A store product: Amount (plus FreeAmount) of money, or of the tokens of the car or weapon ItemId.
    [Serializable]
    public class BankCardsDef : ShopItemDef
    {
        public string ItemId;
        public MoneyType MoneyType;
        public bool IsUnlockPack;
    }
}
