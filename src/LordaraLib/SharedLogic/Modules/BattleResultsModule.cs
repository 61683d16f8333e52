using System;
using System.Linq;
using LordaraLib.SharedLogicClient;
using S;

namespace LordaraLib.SharedLogic.Modules
{
    // Registers battle results: the revenue of the player's league (premium doubles the soft money and chest coins
    // and adds the premium money), its experience, king chest stars, honor points, and a premium chest at every third
    // victory of a premium player. The result registered last is kept for the results screen until cleaned; it counts as a
    // finished match, and the player's first battle is finished. Each registered battle counts towards the battle quests.
    public class BattleResultsModule : SharedLogicModule<BattleResultsModule.ModuleState>
    {
        private const int PremiumFactor = 2;
        private const string PremiumChestTag = "chest_golden";

        [Serializable]
        public class ModuleState
        {
            public BattleResult Results;
            // The revenue the kept result was given by, and whether it was given as premium.
            public string RevenueId;
            public bool IsPremium;
            // The victories towards the premium chest, 1 to 3; a result after the third starts over.
            public int PremiumChestStars;
        }

        private readonly MoneyModule _money;
        private readonly KingChestModule _kingChest;
        private readonly DesertWarsLeaderboardModule _leaderboard;
        private readonly ExperienceModule _experience;
        private readonly GameStatisticsModule _statistics;
        private readonly TutorialModule _tutorial;
        private readonly DesertWarsQuestsModule _quests;

        public BattleResultsModule(Definitions defs, ModuleState state, MoneyModule money, KingChestModule kingChest, DesertWarsLeaderboardModule leaderboard,
            ExperienceModule experience, GameStatisticsModule statistics, TutorialModule tutorial, DesertWarsQuestsModule quests) : base(defs, state)
        {
            _money = money;
            _kingChest = kingChest;
            _leaderboard = leaderboard;
            _experience = experience;
            _statistics = statistics;
            _tutorial = tutorial;
            _quests = quests;
        }

        public BattleResult Results => State.Results;

        public int PremiumChestStars => State.PremiumChestStars;

        // The revenue the kept result was given by.
        private BattleRevenueDef Revenue => Defs.BattleRevenueDefDict[State.RevenueId];

        public int GetBattleRevenueIngame(bool premium = false)
        {
            return Results.Victory ? Revenue.Ingame * (premium ? PremiumFactor : 1) : 0;
        }

        public int GetBattleRevenueReal()
        {
            return Results.Victory ? Revenue.Real : 0;
        }

        public int GetBattleChestMoneyReward(bool premium = false)
        {
            return Revenue.ChestMoney * (premium ? PremiumFactor : 1);
        }

        public void RegisterResult(BattleResult result, bool isPremium)
        {
            State.Results = result;
            State.RevenueId = _leaderboard.League.RevenueId;
            State.IsPremium = isPremium;
            _statistics.AddFinishedGame();
            _tutorial.SetFirstBattleFinished();
            Register(result, isPremium);
        }

        // A battle the app left before its end: registered as it stood, not kept for the results screen.
        public void RegisterUnfinishedBattleResult(BattleResult result)
        {
            Register(result, false);
        }

        public void CleanResult()
        {
            State.Results = null;
        }

        // Gives the premium part of the kept result's revenue when the player turned premium after it was registered.
        public void GivePremiumAccountBonus(bool isPremium)
        {
            if (!isPremium || State.Results == null || State.IsPremium)
            {
                return;
            }
            State.IsPremium = true;
            Give(State.Results, Revenue, PremiumFactor - 1, true);
        }

        private void Register(BattleResult result, bool isPremium)
        {
            var revenue = Defs.BattleRevenueDefDict[_leaderboard.League.RevenueId];
            State.PremiumChestStars = result.Victory ? State.PremiumChestStars % 3 + 1 : State.PremiumChestStars % 3;
            Give(result, revenue, isPremium ? PremiumFactor : 1, isPremium);
            _experience.AddBattleExp(result.Victory, result.Victory ? revenue.VictoryExp : revenue.DefeatExp);
            _kingChest.AddStars(new[] { result.Victory, result.MostKills, result.MostPickups, result.MVP }.Count(star => star));
            if (result.Victory)
            {
                _leaderboard.AddHonorPoints(revenue.HonorPoints);
            }
            // The battle quests count the battle, its kills, a victory and the cubes collected; a count of none shows no progress.
            var counts = new[] { ("TryBattle", 1), ("BattleKills", result.Destroyed), ("BattleVictory", result.Victory ? 1 : 0), ("BattleCollectCubes", result.Collected) };
            foreach (var (questType, amount) in counts.Where(count => count.Item2 > 0))
            {
                _quests.IncrementQuestByType(questType, amount);
            }
        }

        // Gives the soft money and chest coins times factor, and with premium the premium money and chest.
        private void Give(BattleResult result, BattleRevenueDef revenue, int factor, bool premium)
        {
            _money.AddChestCoins(revenue.ChestMoney * factor);
            if (!result.Victory)
            {
                return;
            }
            _money.AddIngame(revenue.Ingame * factor);
            if (premium)
            {
                _money.AddReal(revenue.Real);
                if (State.PremiumChestStars == 3)
                {
                    _money.GiveChestRewards(PremiumChestTag);
                }
            }
        }
    }
}
