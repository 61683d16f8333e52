using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The player's offers: each offer of the definitions is given once, held until it ends or is bought. An offer
    // without an end shows a timer to the end of the day, restarted when it runs out.
    public class OffersModule : SharedLogicModule<OffersModule.ModuleState>
    {
        [Serializable]
        public class ModuleState
        {
            public List<OfferState> Offers = new List<OfferState>();
            // The offers bought or ended.
            public List<string> ClosedOfferIds = new List<string>();
            // The offer whose purchase the store is completing.
            public string ShoppingCartOfferId;
        }

        private readonly SharedTime _time;
        private readonly MoneyModule _money;

        public OffersModule(Definitions defs, ModuleState state, SharedTime time, MoneyModule money) : base(defs, state)
        {
            _time = time;
            _money = money;
        }

        public ModuleEvent<OfferDef, List<ChestsRewardDef>> OnBuyOffer { get; } = new ModuleEvent<OfferDef, List<ChestsRewardDef>>();
        public ModuleEvent<OfferState> OnAddedOffer { get; } = new ModuleEvent<OfferState>();

        // Offers of the definitions not given yet.
        public bool HasNewOffers()
        {
            return NewOffers().Any();
        }

        public bool HasOffer(OfferType type)
        {
            return GetCurrentOffer(type) != null;
        }

        public OfferState GetCurrentOffer(OfferType type)
        {
            return State.Offers.FirstOrDefault(offer => Defs.OfferDefDict[offer.OfferId].OfferType == type);
        }

        public OfferState GetCurrentOffer(string offerId)
        {
            return State.Offers.FirstOrDefault(offer => offer.OfferId == offerId);
        }

        public bool HasOfferForItem(string itemId)
        {
            return State.Offers.Any(offer => Defs.OfferDefDict[offer.OfferId].ItemId == itemId);
        }

        public List<OfferState> GetCurrentOffersList()
        {
            return State.Offers.ToList();
        }

        public bool IsOfferAvailable(string offerId)
        {
            return GetCurrentOffer(offerId) != null;
        }

        // Fills rewards with the offer's rewards.
        public void GetRewards(OfferDef def, List<ChestsRewardDef> rewards)
        {
            rewards.Clear();
            rewards.AddRange(def.RewardIds.Select(id => Defs.ChestsRewardDefDict[id]));
        }

        public TimeSpan RemainTime(OfferState offer, DateTime now)
        {
            return offer.EndTime - now;
        }

        // Gives the offers not given yet.
        public void UpdateOffers()
        {
            foreach (var def in NewOffers().ToList())
            {
                var offer = new OfferState { OfferId = def.Id, EndTime = EndTime(def) };
                State.Offers.Add(offer);
                OnAddedOffer.Invoke(offer);
            }
        }

        // Restarts the run-out timers of the offers without an end.
        public void UpdateFakeTimers()
        {
            var now = _time.Now;
            foreach (var offer in State.Offers.Where(offer => Defs.OfferDefDict[offer.OfferId].DurationHours == 0 && offer.EndTime <= now))
            {
                offer.EndTime = EndTime(Defs.OfferDefDict[offer.OfferId]);
            }
        }

        // Ends the offer once its time is up; one without an end restarts its timer instead.
        public void CloseExpiredOffer(string offerId)
        {
            var offer = GetCurrentOffer(offerId);
            if (offer == null || RemainTime(offer, _time.Now) > TimeSpan.Zero)
            {
                return;
            }
            if (Defs.OfferDefDict[offerId].DurationHours == 0)
            {
                UpdateFakeTimers();
                return;
            }
            Close(offer);
        }

        public void AddOfferToShoppingCart(string offerId)
        {
            State.ShoppingCartOfferId = offerId;
        }

        // Gives a free offer's rewards; it is then closed.
        public void ClaimFreeOffer(string offerId)
        {
            var offer = GetCurrentOffer(offerId);
            var def = Defs.OfferDefDict[offerId];
            if (offer == null || !def.IsFree)
            {
                Debug.LogError("The offer " + offerId + " is not a free offer the player holds");
                return;
            }
            var rewards = new List<ChestsRewardDef>();
            GetRewards(def, rewards);
            rewards.ForEach(reward => _money.GiveReward(reward));
            Close(offer);
            OnBuyOffer.Invoke(def, rewards);
        }

        private IEnumerable<OfferDef> NewOffers()
        {
            return Defs.OfferDefs.Where(def => !IsOfferAvailable(def.Id) && !State.ClosedOfferIds.Contains(def.Id));
        }

        private DateTime EndTime(OfferDef def)
        {
            var now = _time.Now;
            return def.DurationHours > 0 ? now.AddHours(def.DurationHours) : now.Date.AddDays(1);
        }

        private void Close(OfferState offer)
        {
            State.Offers.Remove(offer);
            State.ClosedOfferIds.Add(offer.OfferId);
        }
    }
}
