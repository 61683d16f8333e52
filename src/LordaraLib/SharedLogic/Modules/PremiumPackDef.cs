using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A premium subscription of Duration days, sold in the store under its Id.
    [Serializable]
    public class PremiumPackDef : ShopItemDef
    {
        public string Name;
    }
}
