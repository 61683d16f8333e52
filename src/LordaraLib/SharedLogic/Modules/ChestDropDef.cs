using System;

namespace LordaraLib.SharedLogic.Modules
{
    // One line of a chest's drop table: the chance, in percent, that the chest of that tag gives the reward.
    [Serializable]
    public class ChestDropDef
    {
        public string ChestTag;
        public string RewardId;
        public float Chance;
    }
}
