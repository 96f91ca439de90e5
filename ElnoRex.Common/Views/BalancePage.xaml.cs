/*
 * Drives a balance screen backed by a BalanceViewModel. Votes load each time the page appears, and
 * more are fetched once the last loaded vote scrolls into view. The buy button opens a products
 * page, and load failures are passed to App.HandleException while the handlers are attached.
 */
using System;
using Xamarin.Forms;
using Rallania.Forms.Constraints;
using Rallania.Forms.Views;
using Rallania.Forms.ViewModels;
using ElnoRex.Common.ViewModels;
using ElnoRex.Common.Models;
using ElnoRex.Common.Resx;

namespace ElnoRex.Common.Views
{
	public partial class BalancePage : LoadablePage<BalanceViewModel>
	{
		public BalancePage () : base(new BalanceViewModel ())
		{
			InitializeComponent ();

			Device.OnPlatform (iOS: () => { 
				NavigationPage.SetBackButtonTitle (this, AppResources.BackButtonTitleIOS);
			});
		}
			
		protected async void OnBuyButtonClicked (object sender, EventArgs args)
		{
			Button button = sender as Button;

			// Keeping the button disabled until the push completes stops repeated taps from
			// pushing several products pages.
			button.IsEnabled = false;

			await Navigation.PushAsync (new ProductsPage ());

			button.IsEnabled = true;
		}

		protected async void OnVoteAppearing(object sender, ItemVisibilityEventArgs args)
		{
			VoteModel vote = args.Item as VoteModel;

			// Paging starts only when the item just shown is the last loaded vote and the view
			// model reports more remain.
			if (ViewModel.CanLoadMore && ViewModel.IsLastVote (vote))
				await ViewModel.LoadMoreVotesAsync ();
		}
			
		protected async override void OnAppearing()
		{
			base.OnAppearing ();

			// This runs on every appearance, so votes reload after returning from the products
			// page.
			await ViewModel.LoadVotesAsync ();
		}

		protected override void AttachEventHandlers ()
		{
			ViewModel.LoadFailed += LoadFailed;
		}

		protected override void DetachEventHandlers ()
		{
			// Removing the same handler added in AttachEventHandlers keeps a hidden page from
			// reacting to failures.
			ViewModel.LoadFailed -= LoadFailed;
		}

		private async void LoadFailed (object sender, LoadFailedEventArgs args)
		{
			await App.HandleException (this, args.Failure);
		}
	}
}
