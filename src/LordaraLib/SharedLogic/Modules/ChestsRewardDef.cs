using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A reward: an amount of "real", "ingame", "chestMoney" or "tokens" (the tokens of the car or weapon ItemId).
    [Serializable]
    public class ChestsRewardDef
    {
        public string Id;
        public string ItemType;
        public string ItemId;
        public int Amount;
    }
}
