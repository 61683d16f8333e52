using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A step of the battle chest roulette: the chest the next roll gives and its price in chest coins.
    [Serializable]
    public class BattleChestDef
    {
        public string ChestTag;
        public int Price;
    }
}
