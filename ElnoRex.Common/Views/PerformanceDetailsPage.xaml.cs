using System;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    public partial class PerformanceDetailsPage
    {
        public PerformanceDetailsPage(PerformanceViewModel performanceViewModel)
            : base(performanceViewModel)
        {
            InitializeComponent();

            // Device.OnPlatform takes iOS, Android, WinPhone and default actions in that order, so
            // only iOS sets the back button title.
            Device.OnPlatform(
                () =>
                    {
                        NavigationPage.SetBackButtonTitle(this, Resx.AppResources.BackButtonTitleIOS);
                    },
                null,
                null,
                null);
        }

        public void OnVisitWebsiteClicked(object sender, EventArgs args)
        {
            // Website must hold an absolute URI string, because the Uri constructor throws on null
            // or relative input before the browser opens.
            Device.OpenUri(new Uri(ViewModel.Website));
        }
    }
}
