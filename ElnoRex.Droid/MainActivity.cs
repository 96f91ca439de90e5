/*
 * Android entry activity that prepares the platform and starts the shared App. OnCreate configures
 * image loading with verbose logs off, initializes Forms, reads the package version name, opens a
 * credential store, registers the device and products services and sets the products key before
 * loading App. OnActivityResult passes activity results on to the billing plugin.
 */
using Rallania.Purchases;
using Rallania.Forms.Services;
using Rallania.Purchases.Service;
using Xamarin.Forms;
using FFImageLoading.Forms.Droid;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;

using ElnoRex.Platform.Service;
using ElnoRex.Common;

namespace ElnoRex.Droid
{
	/// <summary>
	/// Portrait only; rotation and resize don't recreate the activity, and SingleTask keeps a
	/// single instance.
	/// </summary>
	[Activity (MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation |  Android.Content.PM.ConfigChanges.ScreenSize), AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTask)]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
		string publicKey = @"YOUR_GOOGLE_PLAY_LICENSE_KEY";
		
		protected override void OnCreate (Bundle bundle) {
			base.OnCreate (bundle);

            CachedImageRenderer.Init();
            var config = new FFImageLoading.Config.Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
            };

            FFImageLoading.ImageService.Instance.Initialize(config);

          
            // Must come before Forms.Context is read below.
            Xamarin.Forms.Forms.Init (this, bundle);

            var context = Xamarin.Forms.Forms.Context;
            var appVersion = context.PackageManager.
                 GetPackageInfo(context.PackageName, 0).VersionName;
            // Credentials persist in shared preferences named "authCache" and are handed to App.
            var store = new Rallania.Cloud.Auth.SharedPreferencesCredentialStore(context, "authCache");

            DependencyService.Register<IDevice, OBNOLIADevice>();
            DependencyService.Register<IProductsService, Rallania.Purchases.Platform.Service.ProductsService>();

			var store2 = DependencyService.Get<IProductsService>();
            var dev = DependencyService.Get<IDevice>();

			// Set before LoadApplication so the key is in place before App runs.
			store2.PublicKey = publicKey;

            LoadApplication (new App (appVersion, store));
		}

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Purchase flows return here; without forwarding, the plugin never sees the result.
            Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }
    }
}
