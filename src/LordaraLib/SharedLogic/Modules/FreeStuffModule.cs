using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The shop's free chest, premium and soft money: each type once a day, and once more after an ad whenever its
    // ad cooldown is over.
    public class FreeStuffModule : SharedLogicModule<FreeStuffModule.ModuleState>
    {
        public enum CooldownTypes
        {
            Chest,
            Premium,
            Soft
        }

        [Serializable]
        public class ModuleState
        {
            // When each type was last claimed, daily and after an ad.
            public Dictionary<CooldownTypes, DateTime> DailyClaims = new Dictionary<CooldownTypes, DateTime>();
            public Dictionary<CooldownTypes, DateTime> AdsClaims = new Dictionary<CooldownTypes, DateTime>();
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;

        public FreeStuffModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money) : base(defs, state)
        {
            _time = time;
            _money = money;
        }

        public ModuleEvent<CooldownTypes> OnAdsStuffClaimed { get; } = new ModuleEvent<CooldownTypes>();

        // The daily one of the type is claimed on the day of now.
        public bool IsOnDailyCooldown(CooldownTypes type, DateTime now)
        {
            DateTime claimed;
            return State.DailyClaims.TryGetValue(type, out claimed) && claimed.Date == now.Date;
        }

        public bool IsOnAdsCooldown(CooldownTypes type, DateTime now)
        {
            return RemainingToOpenTime(type, now) > TimeSpan.Zero;
        }

        // The time until the next ad reward of the type opens.
        public TimeSpan RemainingToOpenTime(CooldownTypes type, DateTime now)
        {
            DateTime claimed;
            if (!State.AdsClaims.TryGetValue(type, out claimed))
            {
                return TimeSpan.Zero;
            }
            return SharedTime.Left(claimed.AddSeconds(GetCooldownInSeconds(type)) - now);
        }

        public float GetCooldownInSeconds(CooldownTypes type)
        {
            return Defs.FreeStuffDefs.First(def => def.CooldownType == type).AdsCooldownSeconds;
        }

        public bool HasAnyFreeStuff(DateTime now)
        {
            return HasFreeCrate(now) || HasFreeMoney(now) || HasFreeSoftMoney(now);
        }

        public bool HasFreeCrate(DateTime now) => HasFree(CooldownTypes.Chest, now);

        public bool HasFreeMoney(DateTime now) => HasFree(CooldownTypes.Premium, now);

        public bool HasFreeSoftMoney(DateTime now) => HasFree(CooldownTypes.Soft, now);

        private bool HasFree(CooldownTypes type, DateTime now)
        {
            return !IsOnDailyCooldown(type, now) || !IsOnAdsCooldown(type, now);
        }

        // The chest's rewards, or null when the daily chest is claimed today.
        public List<ChestsRewardDef> GiveDailyChestToPlayer(string chestTag)
        {
            return Claim(true, CooldownTypes.Chest) ? _money.GiveChestRewards(chestTag) : null;
        }

        // The chest's rewards, or null while the ad chest cools down.
        public List<ChestsRewardDef> GiveAdsChestToPlayer(string chestTag)
        {
            if (!Claim(false, CooldownTypes.Chest))
            {
                return null;
            }
            var rewards = _money.GiveChestRewards(chestTag);
            OnAdsStuffClaimed.Invoke(CooldownTypes.Chest);
            return rewards;
        }

        public void GiveDailyHardToPlayer(string bankId)
        {
            if (Claim(true, CooldownTypes.Premium))
            {
                _money.AddReal(PackAmount(Defs.BankCardsDefs, bankId));
            }
        }

        public void GiveDailySoftToPlayer(string packId)
        {
            if (Claim(true, CooldownTypes.Soft))
            {
                _money.AddIngame(PackAmount(Defs.SoftMoneyShopItemDefs, packId));
            }
        }

        public void GiveAdsHardToPlayer(string bankId)
        {
            if (Claim(false, CooldownTypes.Premium))
            {
                _money.AddReal(PackAmount(Defs.BankCardsDefs, bankId));
                OnAdsStuffClaimed.Invoke(CooldownTypes.Premium);
            }
        }

        public void GiveAdsSoftToPlayer(string packId)
        {
            if (Claim(false, CooldownTypes.Soft))
            {
                _money.AddIngame(PackAmount(Defs.SoftMoneyShopItemDefs, packId));
                OnAdsStuffClaimed.Invoke(CooldownTypes.Soft);
            }
        }

        // The amount of a free money card, with its bonus.
        private static int PackAmount(IEnumerable<ShopItemDef> packs, string id)
        {
            var pack = packs.First(def => def.Id == id);
            return pack.Amount + pack.FreeAmount;
        }

        // Records the claim of the type, unless the daily one is claimed today or the ad one cools down.
        private bool Claim(bool daily, CooldownTypes type)
        {
            var now = _time.Now;
            if (daily ? IsOnDailyCooldown(type, now) : IsOnAdsCooldown(type, now))
            {
                Debug.LogError("The " + (daily ? "daily " : "ad ") + type + " reward is not open yet");
                return false;
            }
            (daily ? State.DailyClaims : State.AdsClaims)[type] = now;
            return true;
        }
    }
}
