using System;

namespace S
{
    // A quest the player holds: the events counted towards it, the time it was given (ticks of the shared time),
    // whether its reward is claimed, and the car or weapon it is about when its type depends on one.
    [Serializable]
    public class QuestState
    {
        public string Id;
        public int Completed;
        public long Timestamp;
        public bool RevenueUsed;
        public string AdditionalQuestParameter;
    }
}
