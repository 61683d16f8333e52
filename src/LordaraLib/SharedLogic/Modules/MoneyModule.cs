/*
 * Keeps the balances in the profile state and changes them only through the Add methods, each of
 * which raises its own change event. TryToSpend is the checked way to pay with soft and premium
 * money, and BuySoftPack pays through it. GiveReward maps a reward def's ItemType onto one of the
 * Add methods, and GiveChestRewards draws one ChestsRewardDef by weight from ChestDropDefs and
 * gives it. SpendTokens is what ItemsModule uses to pay for unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's soft (Ingame) and premium (Real) money, chest coins and the tokens of each car and weapon.
    public class MoneyModule : SharedLogicModule<MoneyModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public int Ingame;
            public int Real;
            public int ChestCoins;
            /// <summary>
            /// Keyed by item id. An item with no entry reads as zero tokens, and spending can leave
            /// an entry at zero rather than removing it.
            /// </summary>
            public Dictionary<string, int> Tokens = new Dictionary<string, int>();
        }

        public MoneyModule(Definitions defs, ModuleState state) : base(defs, state)
        {
        }

        public ModuleEvent OnTokenChanged { get; } = new ModuleEvent();
        public ModuleEvent OnIngameChanged { get; } = new ModuleEvent();
        public ModuleEvent OnRealChanged { get; } = new ModuleEvent();
        public ModuleEvent OnChestCoinsChanged { get; } = new ModuleEvent();
        // What the money was for (or null), which money ran short and by how much.
        public ModuleEvent<string, MoneyType, int> OnOutOfMoney { get; } = new ModuleEvent<string, MoneyType, int>();

        public int Ingame => State.Ingame;
        public int Real => State.Real;
        public int ChestCoins => State.ChestCoins;

        public int Tokens(string itemId)
        {
            int tokens;
            return State.Tokens.TryGetValue(itemId, out tokens) ? tokens : 0;
        }

        // Spends both amounts, or nothing when either money is short; the shortage is reported through OnOutOfMoney.
        public bool TryToSpend(int ingame, int real, string itemId = null)
        {
            // Soft money is checked first, so when both are short only the soft shortage is
            // reported. Example: holding 50 ingame and asking 80 raises OnOutOfMoney(itemId, Soft,
            // 30) and spends nothing.
            if (State.Ingame < ingame)
            {
                OnOutOfMoney.Invoke(itemId, MoneyType.Soft, ingame - State.Ingame);
                return false;
            }
            if (State.Real < real)
            {
                OnOutOfMoney.Invoke(itemId, MoneyType.Premium, real - State.Real);
                return false;
            }
            // Both checks pass before either Add runs, so a purchase never takes only one kind of
            // money.
            AddIngame(-ingame);
            AddReal(-real);
            return true;
        }

        public void BuySoftPack(string id)
        {
            // First throws InvalidOperationException for an unknown pack id.
            var pack = Defs.SoftMoneyShopItemDefs.First(def => def.Id == id);
            // Only the amount matching PriceType is charged and the other is 0. On success the
            // pack's Amount and FreeAmount both arrive as soft money.
            if (TryToSpend(pack.PriceType == MoneyType.Soft ? pack.PriceCost : 0, pack.PriceType == MoneyType.Premium ? pack.PriceCost : 0, id))
            {
                AddIngame(pack.Amount + pack.FreeAmount);
            }
        }

        // Gives a reward, its amount times factor.
        internal void GiveReward(ChestsRewardDef reward, int factor = 1)
        {
            // Example: a tokens reward of 5 with factor 3 adds 15 tokens to reward.ItemId.
            // ItemType strings are matched exactly, case included.
            var amount = reward.Amount * factor;
            switch (reward.ItemType)
            {
                case "real":
                    AddReal(amount);
                    break;
                case "ingame":
                    AddIngame(amount);
                    break;
                case "chestMoney":
                    AddChestCoins(amount);
                    break;
                case "tokens":
                    AddTokens(reward.ItemId, amount);
                    break;
                default:
                    Debug.LogError("Unknown reward type " + reward.ItemType + " of " + reward.Id);
                    break;
            }
        }

        // Gives one reward of the chest's drop table, picked by its chance.
        internal List<ChestsRewardDef> GiveChestRewards(string chestTag)
        {
            // Weighted pick: roll lies between 0 and the total of the chances, and each drop's
            // chance is subtracted until roll reaches zero or below. Example: with chances 70 and
            // 30 and a roll of 85, roll is 15 after the first drop and -15 after the second, so
            // the second is picked.
            var drops = Defs.ChestDropDefs.Where(drop => drop.ChestTag == chestTag).ToList();
            var roll = UnityEngine.Random.Range(0f, drops.Sum(drop => drop.Chance));
            ChestDropDef picked = null;
            foreach (var drop in drops)
            {
                // picked is set before the test, so rounding that keeps roll above zero still ends
                // on the last drop.
                picked = drop;
                if ((roll -= drop.Chance) <= 0f) break;
            }
            // Only a tag with no drops leaves picked null; the roll over a zero total is then
            // never used.
            if (picked == null)
            {
                Debug.LogError("The chest " + chestTag + " has no drops");
                return new List<ChestsRewardDef>();
            }
            // Throws KeyNotFoundException when RewardId has no ChestsRewardDef, and needs
            // Definitions.OnAfterDeserialize to have run.
            var reward = Defs.ChestsRewardDefDict[picked.RewardId];
            GiveReward(reward);
            return new List<ChestsRewardDef> { reward };
        }

        internal bool SpendTokens(string itemId, int amount)
        {
            // Refuses without changing anything when short, so a false return means no tokens were
            // taken.
            if (Tokens(itemId) < amount)
            {
                Debug.LogError("Not enough tokens of " + itemId + ": " + Tokens(itemId) + " of " + amount);
                return false;
            }
            AddTokens(itemId, -amount);
            return true;
        }

        internal void AddTokens(string itemId, int amount)
        {
            // Creates the entry on first use. Unlike the soft and premium adders, a zero amount
            // still raises OnTokenChanged.
            State.Tokens[itemId] = Tokens(itemId) + amount;
            OnTokenChanged.Invoke();
        }

        internal void AddChestCoins(int amount)
        {
            State.ChestCoins += amount;
            OnChestCoinsChanged.Invoke();
        }

        internal void AddIngame(int amount)
        {
            // A zero change is dropped without raising the event. Negative amounts spend, and
            // nothing here stops the balance going below zero.
            if (amount == 0) return;
            State.Ingame += amount;
            OnIngameChanged.Invoke();
        }

        internal void AddReal(int amount)
        {
            if (amount == 0) return;
            State.Real += amount;
            OnRealChanged.Invoke();
        }
    }
}
