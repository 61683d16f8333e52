using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A slot of the token shop: the card it offers and whether the player bought it.
    [Serializable]
    public class TokenShopSlot
    {
        public string ItemDefId;
        public bool IsBought;
    }
}
