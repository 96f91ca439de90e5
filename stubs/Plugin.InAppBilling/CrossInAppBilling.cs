// Stands in for the Plugin.InAppBilling package's CrossInAppBilling: the store the app buys through, plus the calls a test makes on it.
namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        private static InAppBillingImplementation current = new InAppBillingImplementation();

        public static InAppBillingImplementation Current
        {
            get { return current; }
        }

        /// <summary>
        /// Test call: the next purchase is paid instead of cancelled.
        /// </summary>
        public static void PayNextPurchase()
        {
            current.PayNext = true;
        }

        /// <summary>
        /// Test call: while false, every store call fails with BillingUnavailable.
        /// </summary>
        public static void SetBillingAvailable(bool available)
        {
            current.BillingAvailable = available;
        }

        /// <summary>
        /// Test call: a fresh store, available, owning nothing, answering unpaid.
        /// </summary>
        public static void Reset()
        {
            current = new InAppBillingImplementation();
        }
    }
}
