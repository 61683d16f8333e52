using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The daily rewards: one day of the week's rewards a day, claimed again when the day ends; after the week's last
    // day the next week starts, and the last week repeats.
    public class DesertWarsDailyRewardModule : SharedLogicModule<DesertWarsDailyRewardModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public int Day;
            public int Week;
            public DateTime NextClaimTime;
            // The day the daily rewards page was shown by itself.
            public DateTime ShownDate;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;
        private readonly DesertWarsChestModule _chests;

        public DesertWarsDailyRewardModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money, DesertWarsChestModule chests) : base(defs, state)
        {
            _time = time;
            _money = money;
            _chests = chests;
        }

        public ModuleEvent OnNextDay { get; } = new ModuleEvent();
        public ModuleEvent OnNextWeek { get; } = new ModuleEvent();
        // The chest claimed and its rewards.
        public ModuleEvent<ChestDef, List<ChestsRewardDef>> OnClaimChest { get; } = new ModuleEvent<ChestDef, List<ChestsRewardDef>>();
        // No chest, and the reward claimed.
        public ModuleEvent<ChestDef, List<ChestsRewardDef>> OnClaimReward { get; } = new ModuleEvent<ChestDef, List<ChestsRewardDef>>();

        public int CurrentDay => State.Day;

        public int CurrentWeek => State.Week;

        public bool IsInCooldown(DateTime now) => now < State.NextClaimTime;

        // The time until the next reward opens.
        public TimeSpan cooldown => SharedTime.Left(State.NextClaimTime - _time.Now);

        // The page opens by itself once a day while a reward is open.
        public bool IsShowDailyRewardsPage(DateTime now) => !IsInCooldown(now) && State.ShownDate != now.Date;

        public void ShowDailyRewards()
        {
            State.ShownDate = _time.Now.Date;
        }

        // Gives the day's reward and returns it; a chest's rewards go to OnClaimChest and null is returned. Null while
        // the day's reward is claimed.
        public ChestsRewardDef ClaimRewards()
        {
            var now = _time.Now;
            if (IsInCooldown(now))
            {
                Debug.LogError("The daily reward is claimed today");
                return null;
            }
            var def = Defs.DailyRewardsDefs.First(d => d.WeekIndex == State.Week && d.DayOfWeek == State.Day);
            State.NextClaimTime = now.Date.AddDays(1);
            ChestsRewardDef reward = null;
            if (!string.IsNullOrEmpty(def.ChestTag))
            {
                OnClaimChest.Invoke(_chests.GetChestByTag(def.ChestTag), _money.GiveChestRewards(def.ChestTag));
            }
            else
            {
                reward = Defs.ChestsRewardDefDict[def.RewardId];
                _money.GiveReward(reward);
                OnClaimReward.Invoke(null, new List<ChestsRewardDef> { reward });
            }
            if (++State.Day < Defs.DailyRewardsDefs.Count(d => d.WeekIndex == State.Week))
            {
                OnNextDay.Invoke();
                return reward;
            }
            State.Day = 0;
            State.Week = Math.Min(State.Week + 1, Defs.DailyRewardsDefs.Max(d => d.WeekIndex));
            OnNextWeek.Invoke();
            return reward;
        }
    }
}
