/*
 * Code-behind for an about screen: each click handler passes a web address, some from localized
 * resources and some fixed, to one helper that opens it through the device; the constructor also
 * sets the iOS back-button title.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElnoRex.Common.Helpers;

namespace ElnoRex.Common.Views
{
    public partial class AboutPage : ContentPage
    {

        public AboutPage()
        {
            InitializeComponent();

            // The single action fills the iOS slot of Device.OnPlatform, so other platforms keep
            // their default back title.
            Device.OnPlatform(() =>
            {
                NavigationPage.SetBackButtonTitle(this, Resx.AppResources.BackButtonTitleIOS);
            });
        }

		protected void openUrl(string absolutePath)
		{
			// The Uri constructor throws on a string that is not an absolute address, so resource
			// values must be full addresses.
			Device.OpenUri(new Uri(absolutePath));
		}
        public void OnWebsiteClicked(object sender, EventArgs args)
        {
			openUrl(Resx.AppResources.AboutWebsiteURL);
        }
		public void OnFacebookClicked(object sender, EventArgs args)
		{
			openUrl("http://www.facebook.com/elnorex");
		}
        public void OnCompanyWebsiteClicked(object sender, EventArgs args)
        {
			openUrl("http://www.label-company.example");
        }
        public void OnRallaniaMobileClicked(object sender, EventArgs args)
        {
			openUrl("https://www.app-studio.example");
        }
        protected void OnTermsOfUseClicked (object sender, EventArgs e)
        {
            openUrl(Resx.AppResources.AboutTermsURL);
        }
    }
}
