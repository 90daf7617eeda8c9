// Stand-in for the app store behind Unity IAP (no store can be reached here): answers every
// purchase unpaid (OnPurchaseFailed, PaymentDeclined) on a later frame. Only a test's own call to
// MarkNextPurchasePaid makes one purchase succeed; it then gets a Google Play shaped receipt signed
// with this process's secret key, which IsGenuine alone accepts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Purchasing
{
    public sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static readonly List<string> s_paid = new List<string>();
        static readonly byte[] s_key = RandomNumberGenerator.GetBytes(32);
        static int s_orders;

        readonly IStoreListener m_listener;
        readonly ProductCollection m_products;
        Action<Product> m_deferredListener;

        internal StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            m_listener = listener;
            m_products = new ProductCollection(definitions.Select(d => new Product(d)));
        }

        /// <summary>Stand-in only, for tests: the next purchase of this product is paid.</summary>
        public static void MarkNextPurchasePaid(string productId) { s_paid.Add(productId); }

        /// <summary>Stand-in only: whether this purchase data and signature come from a paid purchase of this store.</summary>
        public static bool IsGenuine(string purchaseJson, string signature)
        {
            return purchaseJson != null && signature != null && signature == Sign(purchaseJson);
        }

        static string Sign(string json)
        {
            using (var hmac = new HMACSHA256(s_key)) { return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(json))); }
        }

        public ProductCollection products { get { return m_products; } }

        public void InitiatePurchase(Product product) { InitiatePurchase(product, null); }

        public void InitiatePurchase(Product product, string payload)
        {
            Engine.RunLater(() =>
            {
                if (product == null || !m_products.all.Contains(product)) { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); }
                else if (s_paid.Remove(product.definition.id))
                {
                    product.receipt = Receipt(product, payload);
                    m_listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else { m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); }
            });
        }

        static string Receipt(Product product, string payload)
        {
            string token = Guid.NewGuid().ToString("N");
            string purchase = MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                ["orderId"] = "STANDIN." + (++s_orders),
                ["productId"] = product.definition.id,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["developerPayload"] = payload ?? "",
                ["purchaseToken"] = token,
                ["autoRenewing"] = product.definition.type == ProductType.Subscription,
            });
            string signed = MiniJSON.Json.Serialize(new Dictionary<string, string> { ["json"] = purchase, ["signature"] = Sign(purchase) });
            return MiniJSON.Json.Serialize(new Dictionary<string, string> { ["Store"] = "GooglePlay", ["TransactionID"] = token, ["Payload"] = signed });
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T extension ? extension : default(T); }

        /// <summary>Nothing was bought from this store before, so there is nothing to restore.</summary>
        public void RestoreTransactions(Action<bool> callback) { Engine.RunLater(() => callback(true)); }

        public void RegisterPurchaseDeferredListener(Action<Product> callback) { m_deferredListener = callback; }
    }
}
