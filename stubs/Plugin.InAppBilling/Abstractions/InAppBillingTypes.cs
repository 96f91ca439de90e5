// Stands in for the Plugin.InAppBilling package's Abstractions: the store's product and purchase types.
using System;

namespace Plugin.InAppBilling.Abstractions
{
    /// <summary>
    /// The plugin's ItemType also has Subscription, and its PurchaseState and PurchaseError have
    /// more values; this stub keeps only a few.
    /// </summary>
    public enum ItemType
    {
        InAppPurchase
    }

    public enum PurchaseState
    {
        Purchased,
        Canceled
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        ItemUnavailable,
        AlreadyOwned,
        NotOwned
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }

        public string Description { get; set; }

        public string LocalizedPrice { get; set; }

        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public string PurchaseToken { get; set; }

        public DateTime TransactionDateUtc { get; set; }

        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error)
            : base("The store refused the request: " + error)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
