using System;
using System.Linq;

namespace LordaraLib.SharedLogic.Modules
{
    // The premium account: the store's subscription to one of the premium packs, running its Duration days until it
    // expires.
    public class PremiumModule
    {
        // A premium player's chests open in this part of their time: the chest popup cuts a fifth of it.
        public const float ChestOpenTimeFactor = 0.8f;

        private readonly Definitions _defs;
        private readonly Purchaser _purchaser;

        public PremiumModule(Definitions defs, Purchaser purchaser)
        {
            _defs = defs;
            _purchaser = purchaser;
        }

        // The store bought a premium pack.
        public ModuleEvent OnBuyPremium { get; } = new ModuleEvent();

        public TimeSpan TimeToFinish(DateTime now)
        {
            var subscription = _purchaser.GetActiveSubscriptionInfo();
            return subscription == null ? TimeSpan.Zero : SharedTime.Left(subscription.getExpireDate() - now);
        }

        // The part of the subscription's days gone by; 1 without one.
        public double NormalizedProgress(DateTime now)
        {
            var subscription = _purchaser.GetActiveSubscriptionInfo();
            if (subscription == null)
            {
                return 1;
            }
            var pack = _defs.PremiumPackDefs.First(def => def.Id == subscription.getProductId());
            return 1 - TimeToFinish(now).TotalDays / pack.Duration;
        }
    }
}
