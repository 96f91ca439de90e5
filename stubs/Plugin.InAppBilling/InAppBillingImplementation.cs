// Stands in for the Plugin.InAppBilling package's store implementation: products from InAppBillingCatalog.json, every purchase unpaid unless a test pays it, paid ones owned until consumed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public partial class InAppBillingImplementation
    {
        private readonly List<InAppBillingProduct> catalog;
        private readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        internal bool PayNext { get; set; }

        internal bool BillingAvailable { get; set; } = true;

        public InAppBillingImplementation()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(InAppBillingImplementation).Assembly.Location), "InAppBillingCatalog.json");
            // Products come from InAppBillingCatalog.json beside the assembly, where the plugin
            // asks the app store for them.
            catalog = JsonConvert.DeserializeObject<List<InAppBillingProduct>>(File.ReadAllText(path));
        }

        public Task<bool> ConnectAsync()
        {
            CheckAvailable();
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// itemType is ignored here, where the plugin uses it to choose between in-app and
        /// subscription products.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            CheckAvailable();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(catalog.Where(product => productIds.Contains(product.ProductId)).ToList());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            CheckAvailable();
            lock (owned)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(owned.ToList());
            }
        }

        /// <summary>
        /// No store screen is shown: the result is Purchased only when PayNext was set, and payload
        /// is ignored.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            CheckAvailable();
            if (!catalog.Any(product => product.ProductId == productId))
            {
                throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable);
            }
            lock (owned)
            {
                if (owned.Any(purchase => purchase.ProductId == productId))
                {
                    throw new InAppBillingPurchaseException(PurchaseError.AlreadyOwned);
                }
                var purchase = new InAppBillingPurchase
                {
                    ProductId = productId,
                    TransactionDateUtc = DateTime.UtcNow,
                    State = PayNext ? PurchaseState.Purchased : PurchaseState.Canceled
                };
                if (PayNext)
                {
                    PayNext = false;
                    purchase.Id = "GPA." + RandomHex(8);
                    purchase.PurchaseToken = RandomHex(32);
                    owned.Add(purchase);
                }
                return Task.FromResult(purchase);
            }
        }

        public Task<InAppBillingPurchase> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            CheckAvailable();
            lock (owned)
            {
                var purchase = owned.FirstOrDefault(item => item.ProductId == productId && item.PurchaseToken == purchaseToken);
                if (purchase == null)
                {
                    throw new InAppBillingPurchaseException(PurchaseError.NotOwned);
                }
                owned.Remove(purchase);
                return Task.FromResult(purchase);
            }
        }

        private void CheckAvailable()
        {
            if (!BillingAvailable)
            {
                throw new InAppBillingPurchaseException(PurchaseError.BillingUnavailable);
            }
        }

        private static string RandomHex(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }
    }
}
