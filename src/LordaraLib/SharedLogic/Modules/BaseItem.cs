using System;

namespace LordaraLib.SharedLogic.Modules
{
    // What every item of the game (car, weapon, chip) is defined by.
    [Serializable]
    public class BaseItem
    {
        public string Id;
        public string Name;
        public string Icon;
        public int Rarity;
        public string Description;
    }
}
