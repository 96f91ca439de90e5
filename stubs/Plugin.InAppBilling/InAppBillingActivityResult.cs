// Stands in for the Plugin.InAppBilling package's hand-over of the store screen's result to a pending purchase.
using Android.App;
using Android.Content;

namespace Plugin.InAppBilling
{
    public partial class InAppBillingImplementation
    {
        /// <summary>
        /// Purchases on this machine finish without the store's screen, so no result is ever
        /// pending and nothing is handed on.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
