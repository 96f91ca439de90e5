/*
 * Shows products from a ProductsViewModel and starts a purchase when a row is tapped or its buy
 * button is clicked. Products are loaded each time the page appears. The view model's LoadFinished
 * and LoadFailed events drive the result: a finish carrying a ProductModel closes the page, and
 * most failures go to the app's shared exception handler.
 */
using ElnoRex.Common.Helpers.Localization;
using System;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using Rallania.Purchases.Models;
using Rallania.Purchases.Service;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    public partial class ProductsPage : LoadablePage<ProductsViewModel>
    {
        public ProductsPage() : base(new ProductsViewModel())
        {
            InitializeComponent();

            // The single action is the iOS argument, so only iOS gets this back-button title.
            Device.OnPlatform(() => {
                NavigationPage.SetBackButtonTitle(this, Resx.AppResources.BackButtonTitleIOS);
            });
        }

        protected async void OnProductSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var product = args.SelectedItem as ProductModel;
            if (product != null)
            {
                ((ListView)sender).SelectedItem = null;
                await ViewModel.PurchaseProductAsync(product);
            }
        }

        protected async void OnBuyButtonClicked(object sender, EventArgs args)
        {
            var button = sender as Button;
            // Stays disabled until the purchase call returns, so repeated taps cannot start
            // overlapping purchases.
            button.IsEnabled = false;
            // Each row's button inherits that row's ProductModel as its binding context.
            var product = button.BindingContext as ProductModel;
            if (product != null)
            {
                await ViewModel.PurchaseProductAsync(product);
            }
            button.IsEnabled = true;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.LoadAvailableProductsAsync();
        }

        protected override void AttachEventHandlers()
        {
            ViewModel.LoadFinished += LoadFinished;
            ViewModel.LoadFailed += LoadFailed;
        }

        protected override void DetachEventHandlers()
        {
            ViewModel.LoadFinished -= LoadFinished;
            ViewModel.LoadFailed -= LoadFailed;
        }

        async void LoadFinished(object sender, LoadFinishedEventArgs args)
        {
            var product = args.Context as ProductModel;
            // A finish whose context is not a ProductModel leaves the page open.
            if (product != null)
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    await DisplayAlert(Resx.AppResources.AlertProductPurchasedTitle, product.Title, Resx.AppResources.OK);
                }
                await Navigation.PopAsync();
            }
        }

        async void LoadFailed(object sender, LoadFailedEventArgs args)
        {
            var e = args.Failure as ProductException;
            // An AlreadyOwned failure is ignored without any message, while every other failure
            // reaches App.HandleException.
            if (e != null && e.Reason == ProductException.ProductExceptionReason.AlreadyOwned)
            {
                return;
            }
            await App.HandleException(this, args.Failure);
        }
    }
}
