using System;
using System.Collections.Generic;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The king chest: battles give it stars, up to 25; with 25 it opens and gives the rewards of "chest_crown", then
    // cools down for a day, and no stars are collected until the cooldown is over.
    public class KingChestModule : SharedLogicModule<KingChestModule.ModuleState>
    {
        public const int StarsToOpen = 25;
        private const string ChestTag = "chest_crown";
        private static readonly TimeSpan Cooldown = TimeSpan.FromDays(1);

        [Serializable]
        public class ModuleState
        {
            public int Stars;
            public DateTime CooldownEnd;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;

        public KingChestModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money) : base(defs, state)
        {
            _time = time;
            _money = money;
        }

        // The cooldown started; its end, in ticks of the shared time.
        public ModuleEvent<long> OnKingChestCooldownStarted { get; } = new ModuleEvent<long>();

        public int Stars => State.Stars;

        // The cooldown left now.
        public TimeSpan cooldown => RemainedTimeToAllowStarCollection(_time.Now);

        public TimeSpan RemainedTimeToAllowStarCollection(DateTime now)
        {
            return SharedTime.Left(State.CooldownEnd - now);
        }

        public bool IsInCooldown(DateTime now)
        {
            return RemainedTimeToAllowStarCollection(now) > TimeSpan.Zero;
        }

        public bool CanOpen()
        {
            return State.Stars >= StarsToOpen;
        }

        // The chest's rewards, or null without 25 stars.
        public List<ChestsRewardDef> TryOpenChest()
        {
            if (!CanOpen())
            {
                Debug.LogError("The king chest has " + State.Stars + " of " + StarsToOpen + " stars");
                return null;
            }
            State.Stars = 0;
            State.CooldownEnd = _time.Now + Cooldown;
            OnKingChestCooldownStarted.Invoke(State.CooldownEnd.Ticks);
            return _money.GiveChestRewards(ChestTag);
        }

        internal void AddStars(int stars)
        {
            if (!IsInCooldown(_time.Now))
            {
                State.Stars = Math.Min(State.Stars + stars, StarsToOpen);
            }
        }
    }
}
