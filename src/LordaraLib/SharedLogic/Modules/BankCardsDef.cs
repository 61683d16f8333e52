using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A store product: Amount (plus FreeAmount) of money, or of the tokens of the car or weapon ItemId.
    [Serializable]
    public class BankCardsDef
    {
        public string Id;
        public string ItemId;
        public int Amount;
        public int FreeAmount;
        public string Icon;
        public MoneyType MoneyType;
        public bool IsUnlockPack;
    }
}
