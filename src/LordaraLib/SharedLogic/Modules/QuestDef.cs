using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A quest: Amount of the game events of QuestType (about Param), for the rewards RevenueId and RevenueId2. A
    // "Regular" quest is open CooldownTime seconds after it is given; a "Career" quest belongs to a career step.
    [Serializable]
    public class QuestDef
    {
        public string Id;
        public string Name;
        public string Description;
        public string QuestType;
        public string QuestClass;
        public int Amount;
        public int CooldownTime;
        public string RevenueId;
        public string RevenueId2;
        public string Param;
    }
}
