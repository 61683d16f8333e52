/*
 * Keeps the token shop's daily offer in ModuleState: RefreshShop replaces all slots with new cards
 * and sets the next refresh to the coming midnight of SharedTime. BuyCardInSlot charges the card's
 * price through MoneyModule, then credits the tokens and marks the slot. Both raise
 * OnTokenShopRefreshed. The Seen flag is cleared on each refresh and set only by SetSeen, so the
 * UI can tell new deals from viewed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaraLib.SharedLogic.Modules
{
    // The token shop's daily deals: three cards picked at random each day, each bought once.
    public class TokenShopModule : SharedLogicModule<TokenShopModule.ModuleState>
    {
        /// <summary>
        /// With fewer than three defs, Take yields fewer slots.
        /// </summary>
        private const int SlotCount = 3;

        [Serializable]
        public class ModuleState
        {
            public List<TokenShopSlot> Slots = new List<TokenShopSlot>();
            /// <summary>
            /// A new state holds DateTime.MinValue here, so the first RefreshShop always picks
            /// cards.
            /// </summary>
            public DateTime RefreshTime;
            public bool Seen;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;

        public TokenShopModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money) : base(defs, state)
        {
            _time = time;
            _money = money;
        }

        // The cards were picked anew, or one was bought.
        public ModuleEvent OnTokenShopRefreshed { get; } = new ModuleEvent();

        public bool CanRefresh(DateTime now) => now >= State.RefreshTime;

        public bool IsSeenAfterRefresh() => State.Seen;

        public TimeSpan RemainingTime(DateTime now)
        {
            return SharedTime.Left(State.RefreshTime - now);
        }

        public TokenShopSlot GetItemInSlot(int slot) => State.Slots[slot];

        // Picks the day's cards once the day of the last ones has ended.
        public void RefreshShop()
        {
            var now = _time.Now;
            if (!CanRefresh(now))
            {
                return;
            }
            // A fresh random key per def shuffles the defs, so the three cards are different defs.
            State.Slots = Defs.TokenShopItemDefs.OrderBy(def => UnityEngine.Random.value).Take(SlotCount)
                .Select(def => new TokenShopSlot { ItemDefId = def.Id }).ToList();
            // A refresh at 15:40 sets the next one to 00:00 of the following day.
            State.RefreshTime = now.Date.AddDays(1);
            State.Seen = false;
            OnTokenShopRefreshed.Invoke();
        }

        public void SetSeen()
        {
            State.Seen = true;
        }

        // Buys the slot's tokens with its money, once.
        public void BuyCardInSlot(int slot)
        {
            var item = State.Slots[slot];
            var def = Defs.TokenShopItemDefDict[item.ItemDefId];
            // The price goes to the soft or the premium argument by Currency, the other being 0.
            // IsBought is checked first, so a bought card is never charged again.
            if (item.IsBought || !_money.TryToSpend(def.Currency == MoneyType.Soft ? def.Price : 0, def.Currency == MoneyType.Premium ? def.Price : 0, def.Id))
            {
                return;
            }
            _money.AddTokens(def.ItemId, def.Amount);
            item.IsBought = true;
            OnTokenShopRefreshed.Invoke();
        }
    }
}
