using System;

namespace LordaraLib.SharedLogic.Modules
{
    // The daily reward of a day of a week: the chest ChestTag, or else the reward RewardId.
    [Serializable]
    public class DailyRewardsDef
    {
        public string ChestTag;
        public string RewardId;
        public int WeekIndex;
        public int DayOfWeek;
    }
}
