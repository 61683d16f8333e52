using System;

namespace LordaraLib.SharedLogic.Modules
{
    // One level of a car or weapon: Level 0 is what an unlock installs; the next levels are bought with the item's
    // tokens and soft money and take Duration seconds. The stats shown on the garage screens are here too.
    [Serializable]
    public class UpgradeDef
    {
        public string Id;
        public string ItemId;
        public int Level;
        public UpgradeType UpgradeType;
        public int Duration;
        public int TokenPrice;
        public int IngamePrice;
        public int ExpGain;
        public int HitPoints;
        public int Speed;
        public float UIDamage;
        public int MaxDistance;
        public float UI_Weight;
        public float UI_MobilityRating;
        public float UI_FireRate;
        public float UI_Special;
    }
}
