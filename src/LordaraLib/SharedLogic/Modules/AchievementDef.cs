using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A level of the achievement Type: reached at Goal game events of that type (once, if not IsCountable), it gives
    // RewardId and ProgressPoints. Grade 0, 1 or 2 is bronze, silver or gold.
    [Serializable]
    public class AchievementDef
    {
        public string Type;
        public int Level;
        public int Grade;
        public int Goal;
        public bool IsCountable;
        public string RewardId;
        public string Description;
        public int ProgressPoints;
        public int OrderIndex;
    }
}
