using System;

namespace LordaraLib.SharedLogic.Modules
{
    // What a shop card shows of its product: Amount (plus FreeAmount), or Duration days of premium.
    [Serializable]
    public class ShopItemDef
    {
        public string Id;
        public string Icon;
        public int Amount;
        public int FreeAmount;
        public int Duration;
    }
}
