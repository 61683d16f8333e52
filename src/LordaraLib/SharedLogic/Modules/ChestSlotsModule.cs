using System;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogicClient;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's chest slots, one chest opening at a time: premium halves the time, an ad takes some off, premium
    // money opens a chest at once. Chest coins roll the battle chest roulette, each roll dearer until the day ends.
    public class ChestSlotsModule : SharedLogicModule<ChestSlotsModule.ModuleState>
    {
        // An ad takes this off the opening chest, once per AdReducePeriod.
        private static readonly TimeSpan AdReduceTime = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan AdReducePeriod = TimeSpan.FromHours(1);

        [Serializable]
        public class ModuleState
        {
            public ChestSlotInfo[] Slots = new ChestSlotInfo[4];
            public DateTime LastAdReduce;
            // The rolls since the price was reset, and when it resets next.
            public int Rolls;
            public DateTime PriceResetTime;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;
        private readonly DesertWarsChestModule _chests;
        private readonly DesertWarsQuestsModule _quests;

        public ChestSlotsModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money, DesertWarsChestModule chests, DesertWarsQuestsModule quests) : base(defs, state)
        {
            _time = time;
            _money = money;
            _chests = chests;
            _quests = quests;
        }

        public ModuleEvent OnSlotsChanged { get; } = new ModuleEvent();
        // A battle chest was rolled: the price has gone up until RemainTime has passed.
        public ModuleEvent OnChestOpened { get; } = new ModuleEvent();
        public ModuleEvent OnFailedToReduceTimeByMoney { get; } = new ModuleEvent();

        public ChestSlotInfo GetSlotInfo(int slot) => State.Slots[slot];

        public IList<ChestSlotInfo> GetChestSlotsInfo() => State.Slots;

        // A chest not opening yet has its whole time left; a premium player's chests take ChestOpenTimeFactor of it, the cut
        // in whole seconds.
        public TimeSpan RemainingToOpenTime(int slot, DateTime now, bool isPremium)
        {
            var info = State.Slots[slot];
            var openTime = TimeSpan.FromSeconds(_chests.GetChestByTag(info.ChestTag).OpenTimeSeconds);
            var premiumCut = TimeSpan.FromSeconds(Math.Round(openTime.TotalSeconds * (1 - PremiumModule.ChestOpenTimeFactor)));
            return SharedTime.Left((info.IsOpening ? new DateTime(info.OpenEndTimeStamp) - now : openTime) - (isPremium ? premiumCut : TimeSpan.Zero));
        }

        public bool IsAnyOpeningChests(DateTime now)
        {
            return State.Slots.Any(slot => slot.IsOpening && slot.OpenEndTimeStamp > now.Ticks);
        }

        public bool AdReduceAvailable(DateTime now) => now >= State.LastAdReduce + AdReducePeriod;

        // The chest's ImmediatelyOpenCost for the part of its time left, a started coin counting whole.
        public int GetPriceForReducingByMoney(int slot, DateTime now, bool isPremium)
        {
            var def = _chests.GetChestByTag(State.Slots[slot].ChestTag);
            var left = RemainingToOpenTime(slot, now, isPremium);
            return left > TimeSpan.Zero ? (int)Math.Ceiling(def.ImmediatelyOpenCost * left.TotalSeconds / def.OpenTimeSeconds) : 0;
        }

        // The roll price resets when the day ends.
        public bool CanResetPrice(DateTime now) => now >= State.PriceResetTime;

        public TimeSpan RemainTime(DateTime now)
        {
            return SharedTime.Left(State.PriceResetTime - now);
        }

        public int GetCurrentChestPrice() => Step().Price;

        public bool CanRollForChest() => _money.ChestCoins >= GetCurrentChestPrice();

        public string GetCurrentChestTag() => Step().ChestTag;

        // The chest's rewards, or null while its time is not up.
        public List<ChestsRewardDef> TryOpenChest(int slot, bool isPremium)
        {
            return RemainingToOpenTime(slot, _time.Now, isPremium) > TimeSpan.Zero ? null : Open(slot);
        }

        // Starts the chest's timer, unless another chest is opening.
        public void StartOpeningChest(int slot)
        {
            var now = _time.Now;
            if (IsAnyOpeningChests(now))
            {
                return;
            }
            State.Slots[slot].IsOpening = true;
            State.Slots[slot].OpenEndTimeStamp = now.AddSeconds(_chests.GetChestByTag(State.Slots[slot].ChestTag).OpenTimeSeconds).Ticks;
            OnSlotsChanged.Invoke();
        }

        public void ReduceTimeByAd(int slot)
        {
            var now = _time.Now;
            if (!AdReduceAvailable(now))
            {
                return;
            }
            State.LastAdReduce = now;
            State.Slots[slot].OpenEndTimeStamp -= AdReduceTime.Ticks;
            OnSlotsChanged.Invoke();
        }

        // The chest's rewards for premium money, or null when it is short.
        public List<ChestsRewardDef> TryInstantOpenAndGiveRewardsFromChest(int slot, bool isPremium)
        {
            if (!_money.TryToSpend(0, GetPriceForReducingByMoney(slot, _time.Now, isPremium), State.Slots[slot].ChestTag))
            {
                OnFailedToReduceTimeByMoney.Invoke();
                return null;
            }
            return Open(slot);
        }

        public void ResetPrice()
        {
            var now = _time.Now;
            if (CanResetPrice(now))
            {
                State.Rolls = 0;
                State.PriceResetTime = now.Date.AddDays(1);
            }
        }

        // The current battle chest's rewards for its price in chest coins, or null when they are short.
        public List<ChestsRewardDef> RollForChest()
        {
            if (!CanRollForChest())
            {
                return null;
            }
            var step = Step();
            _money.AddChestCoins(-step.Price);
            State.Rolls++;
            var rewards = Give(step.ChestTag);
            OnChestOpened.Invoke();
            return rewards;
        }

        // The roll of the battle chest roulette now; after its last step the last one repeats.
        private BattleChestDef Step() => Defs.BattleChestDefs[Math.Min(State.Rolls, Defs.BattleChestDefs.Count - 1)];

        private List<ChestsRewardDef> Open(int slot)
        {
            var rewards = Give(State.Slots[slot].ChestTag);
            // The emptied slot keeps the chest's tag: the chest popup, told of the change, shows the rewards by it.
            State.Slots[slot] = new ChestSlotInfo { ChestTag = State.Slots[slot].ChestTag };
            OnSlotsChanged.Invoke();
            return rewards;
        }

        private List<ChestsRewardDef> Give(string chestTag)
        {
            _quests.IncrementQuestByType("OpenChest", 1);
            return _money.GiveChestRewards(chestTag);
        }
    }
}
