using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A step of the career: up to three quests, and the rewards RewardId and RewardId2 once all are claimed.
    [Serializable]
    public class CareerStepDef
    {
        public string Id;
        public string Name;
        public string RewardId;
        public string RewardId2;
        public string Quest1;
        public string Quest2;
        public string Quest3;
    }
}
