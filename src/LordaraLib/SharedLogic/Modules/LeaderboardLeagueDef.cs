using System;

namespace LordaraLib.SharedLogic.Modules
{
    // A league of the leaderboard: the honor points it spans and the revenue of its battles (a BattleRevenueDef).
    [Serializable]
    public class LeaderboardLeagueDef
    {
        public string Id;
        public string Name;
        public string RevenueId;
        public int MinHonorPoints;
        public int MaxHonorPoints;
    }
}
