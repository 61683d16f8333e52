/*
 * Definition of a chest: its rarity, opening time and cost to open at once.
 */
using System;

namespace LordaraLib.SharedLogic.Modules
{
    [Serializable]
    public class ChestDef
    {
        public string Id;
        public string Name;
        public string Tag;
        public int ChestRarity;
        public int OpenTimeSeconds;
        public int ImmediatelyOpenCost;
    }
}
