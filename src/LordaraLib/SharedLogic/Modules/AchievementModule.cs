using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's achievements: each type counts its game events and climbs its levels, one reward a level.
    public class AchievementModule : SharedLogicModule<AchievementModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public DateTime FirstLogin;
            public Dictionary<string, AchievementState> Achievements = new Dictionary<string, AchievementState>();
        }

        [Serializable]
        public class AchievementState
        {
            public int CurrentProgress;
            // The levels whose reward is collected.
            public int CollectedLevels;
            // The type's levels, in order.
            [NonSerialized] internal List<AchievementDef> Levels;

            public bool AllRewardsCollected => CollectedLevels >= Levels.Count;

            // The level to reach next, or the last one once all are collected.
            internal AchievementDef CurrentLevel => Levels[Math.Min(CollectedLevels, Levels.Count - 1)];

            public bool IsRewardAvailable()
            {
                return !AllRewardsCollected && CurrentProgress >= CurrentLevel.Goal;
            }
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;

        public AchievementModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money) : base(defs, state)
        {
            _time = time;
            _money = money;
            if (State.FirstLogin == default(DateTime))
            {
                State.FirstLogin = time.Now;
            }
            foreach (var levels in Defs.AchievementDefs.GroupBy(def => def.Type))
            {
                AchievementState achievement;
                if (!State.Achievements.TryGetValue(levels.Key, out achievement))
                {
                    State.Achievements[levels.Key] = achievement = new AchievementState();
                }
                achievement.Levels = levels.OrderBy(def => def.Level).ToList();
            }
        }

        // The type and its progress.
        public ModuleEvent<string, int> OnProgressUpdated { get; } = new ModuleEvent<string, int>();
        // The type and the level reached next.
        public ModuleEvent<string, AchievementDef> OnAchievementLevelUpgraded { get; } = new ModuleEvent<string, AchievementDef>();
        // Whether a reward is waiting may have changed.
        public ModuleEvent OnNeedUpdateAchievementsNotification { get; } = new ModuleEvent();

        public IReadOnlyDictionary<string, AchievementState> Achievements => State.Achievements;

        public int AchievementsUnlocked => State.Achievements.Values.Sum(achievement => achievement.CollectedLevels);

        public int AchievementLevelsTotal => Defs.AchievementDefs.Count;

        public bool AnyRewardAvailable => State.Achievements.Values.Any(achievement => achievement.IsRewardAvailable());

        public int DaysFromFirstLogin => (int)(_time.Now - State.FirstLogin).TotalDays;

        public List<AchievementDef> GetAchievementCurrentLevelDefinitionsList()
        {
            return State.Achievements.Values.Select(achievement => achievement.CurrentLevel).ToList();
        }

        // Counts game events towards the achievement of their type, unless all its rewards are collected.
        internal void AddProgress(string type, int amount)
        {
            AchievementState achievement;
            if (!State.Achievements.TryGetValue(type, out achievement) || achievement.AllRewardsCollected)
            {
                return;
            }
            achievement.CurrentProgress += amount;
            OnProgressUpdated.Invoke(type, achievement.CurrentProgress);
            OnNeedUpdateAchievementsNotification.Invoke();
        }

        // Gives the reward of the level reached and moves to the next level.
        public List<ChestsRewardDef> ClaimReward(string type)
        {
            var achievement = State.Achievements[type];
            if (!achievement.IsRewardAvailable())
            {
                Debug.LogError("No reward of the achievement " + type + " to claim");
                return new List<ChestsRewardDef>();
            }
            var reward = Defs.ChestsRewardDefDict[achievement.CurrentLevel.RewardId];
            _money.GiveReward(reward);
            achievement.CollectedLevels++;
            OnAchievementLevelUpgraded.Invoke(type, achievement.CurrentLevel);
            OnNeedUpdateAchievementsNotification.Invoke();
            return new List<ChestsRewardDef> { reward };
        }
    }
}
