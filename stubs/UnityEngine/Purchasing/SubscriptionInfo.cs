// Stand-in for Unity IAP's UnityEngine.Purchasing.SubscriptionInfo: the product and expiry of a subscription.
using System;

namespace UnityEngine.Purchasing
{
    public class SubscriptionInfo
    {
        private readonly string _productId;
        private readonly DateTime _expireDate;

        public SubscriptionInfo(string productId, DateTime expireDate)
        {
            _productId = productId;
            _expireDate = expireDate;
        }

        public string getProductId() => _productId;
        public DateTime getExpireDate() => _expireDate;
    }
}
