using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace LordaraLib.SharedLogic.Modules
{
    // The in-app purchase service. The store behind it is a stand-in, as billing is not here: it is initialized with
    // the product catalog (Resources/Products: id, price, currency), fails every purchase and has no subscription;
    // only a test sets one.
    public class Purchaser
    {
        [Serializable]
        public class Product
        {
            public string Id;
            public decimal Price;
            public string Currency;
        }

        private Dictionary<string, Product> _products;

        internal SubscriptionInfo Subscription;

        public event Action OnProductsLoaded = () => { };

        public void Initialize(List<Product> catalog)
        {
            _products = catalog.ToDictionary(product => product.Id);
            OnProductsLoaded();
        }

        public bool IsInitialized()
        {
            return _products != null;
        }

        // The price of that many of the product, then its currency: "0.99 USD".
        public string GetPriceString(string productId, decimal amount)
        {
            var product = _products[productId];
            return (product.Price * amount).ToString("0.00", CultureInfo.InvariantCulture) + " " + product.Currency;
        }

        public void BuyProductID(string productId)
        {
            Debug.LogWarning("Purchaser: the purchase of " + productId + " failed: the store is not available");
        }

        public bool IsAnySubscriptionActive()
        {
            return Subscription != null && Subscription.getExpireDate() > DateTime.UtcNow;
        }

        public SubscriptionInfo GetActiveSubscriptionInfo()
        {
            return IsAnySubscriptionActive() ? Subscription : null;
        }
    }
}
