/*
 * The App class creates the shared ElnoRexService from the given credential store and sets the
 * resource culture from the device, except on WinPhone. It then shows the main page. Its static
 * helpers reach the running instance through Current and queue navigation messages and alerts on
 * the main thread. HandleException turns an exception into a localized error alert, and it logs
 * out and navigates with no item when the service marks the error as requiring it.
 */
using Rallania.Cloud.Auth;
using Rallania.Purchases.Service;
using System;
using System.Text;
using System.Threading.Tasks;
using ElnoRex.Common.Helpers.Localization;
using ElnoRex.Common.Resx;
using ElnoRex.Common.Service;
using ElnoRex.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static ElnoRex.Common.ViewModels.DrawerItemViewModel;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace ElnoRex.Common
{
    public partial class App : Application
    {

        #region Properties

        /// <summary>
        /// Static backing field, so App.VersionName can be read without an instance once the
        /// constructor has set it.
        /// </summary>
        private static string versionName;

        public ElnoRexService Service
        {
            get;
            protected set;
        }

        #endregion

        #region Application life cycle methods

        public App(String versionName, ICredentialStore credentialStore)
        {
            InitializeComponent();

            VersionName = versionName;

            if (Device.OS != TargetPlatform.WinPhone)
            {
                // Override the device culture info with the predicted culture info. This is to handle the case where the user
                // changed the languages in the OS settings and expects the device culture info to be changed accordingly.
                var deviceCultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                // This runs before MainPage is created, so resource lookups made while that page
                // builds use this culture.
                AppResources.Culture = deviceCultureInfo;
            }

            this.Service = new ElnoRexService(credentialStore);

            MainPage = new MainPage();
        }

        protected override void OnStart()
        {}

        protected override void OnSleep()
        {}

        protected override void OnResume()
        {}

        #endregion

        #region Utility methods

        /// <summary>
        /// Subscribers receive the App as sender under the "NavigateTo" name, and a null itemKind
        /// is forwarded unchanged; HandleException sends null after logging out.
        /// </summary>
        public static void NavigateTo(ItemKind? itemKind = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var app = Current as App;
                MessagingCenter.Send(app, "NavigateTo", itemKind);
            });
        }

        public static void DisplayAlert(String title, String message, String accept)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var app = Current as App;
                await app.MainPage.DisplayAlert(title, message, accept);
            });
        }

        public static String VersionName
        {
            get
            {
                return App.versionName;
            }
            protected set
            {
                versionName = value;
            }
        }

        /// <summary>
        /// Requires Current to be an App with Service set; the shouldLogOut flag can only become
        /// true through GetExceptionInfo, so a ProductException never causes a logout.
        /// </summary>
        public static async Task HandleException(Page page, Exception exception)
        {
            var app = Current as App;
            var service = app.Service;
            bool shouldLogOut = false;
            string message = null;

            var productException = exception as ProductException;
            if (productException == null)
            {
                // Item1 is a resource key, whose own text is shown if no resource matches; Item2
                // is the logout flag.
                var exceptionInfo = service.GetExceptionInfo(exception);
                var name = exceptionInfo.Item1;
                shouldLogOut = exceptionInfo.Item2;
                if (name != null)
                {
                    message = AppResources.ResourceManager.GetString(name, AppResources.Culture) ?? name;
                }
                else
                {
                    message = AppResources.general_unknown;
                }
            }
            else
            {
                if (productException.Reason == ProductException.ProductExceptionReason.Message)
                {
                    message = productException.Message;
                }

                // This is still null when Reason is not Message, or when it is Message but the
                // exception's Message is null.
                if (message == null)
                {
                    // For example, a Reason value R on Android gives the key
                    // "ProductExceptionReason:android:R".
                    var name = "ProductExceptionReason:" + Device.OnPlatform("ios", "android", "winphone") + ":" + productException.Reason;
                    message = AppResources.ResourceManager.GetString(name, AppResources.Culture) ?? name;
                }
            }

            // The alert is awaited first, so logout and navigation happen only after the user
            // dismisses it.
            await page.DisplayAlert(AppResources.AlertErrorTitle, message, AppResources.OK);

            if (shouldLogOut)
            {
                // LogOut failures are swallowed, so navigation still runs.
                try
                {
                    service.LogOut();
                }
                catch { }
                NavigateTo(null);
            }
        }

        #endregion

    }
}
