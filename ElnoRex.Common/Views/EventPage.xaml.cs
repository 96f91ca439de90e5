/*
 * Code-behind for an event screen that wires user input to an EventViewModel and pushes product,
 * performance and detail pages onto the navigation stack. It also starts paging when the last
 * loaded performance scrolls into view. Load events from the view model are subscribed through the
 * base class's attach and detach hooks. The load context decides the response: a bonus-coins alert
 * after a successful join, an invalid-code alert on a 404, and App.HandleException for other
 * failures.
 */
using Rallania.Cloud.Net;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using System;
using ElnoRex.Common.Models;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
	public partial class EventPage : LoadablePage<EventViewModel>
	{
		public EventPage()
			: base(new EventViewModel())
		{
			InitializeComponent();

			// Pressing return in the join code field runs the join command, but only when
			// CanExecute allows it.
			this.joinCodeEntry.Completed += (sender, e) =>
			{
				if (this.ViewModel.JoinEventCommand.CanExecute(null))
					this.ViewModel.JoinEventCommand.Execute(null);
			};

			Device.OnPlatform(
				iOS: () => NavigationPage.SetBackButtonTitle(this, AppResources.BackButtonTitleIOS));
		}

		#region Event handlers

		protected async void OnBuyButtonClicked(object sender, EventArgs args)
		{
			var button = sender as Button;
			// The button stays disabled until the push completes, so repeated taps cannot stack
			// several products pages.
			button.IsEnabled = false;

			await this.Navigation.PushAsync(new ProductsPage());

			button.IsEnabled = true;
		}

		protected async void OnPerformanceSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var performance = (PerformanceModel)args.SelectedItem;
			// Clearing SelectedItem raises this handler again with a null item, which this check
			// ignores. The reset lets the same row be tapped again later.
			if (performance != null)
			{
				((ListView)sender).SelectedItem = null;

				await this.Navigation.PushAsync(new PerformancePage(performance));
			}
		}

		protected async void OnShowInfo(object sender, EventArgs args)
		{
			if (this.ViewModel.HasJoinedEvent)
			{
				var visualElement = sender as VisualElement;
				visualElement.IsEnabled = false;

				await this.Navigation.PushAsync(new EventDetailsPage(this.ViewModel));

				visualElement.IsEnabled = true;
			}
		}

		protected async void OnPerformanceAppearing(object sender, ItemVisibilityEventArgs args)
		{
			var performance = args.Item as PerformanceModel;
			// Paging starts only when the appearing item is the last loaded one and the view model
			// reports more to load.
			if (performance != null && this.ViewModel.CanLoadMore && this.ViewModel.IsLastPerformance(performance))
			{
				await this.ViewModel.LoadMorePerformancesAsync();
			}
		}

		#endregion

		#region Overriden methods

		protected override void OnAppearing()
		{
			base.OnAppearing();

			this.ViewModel.UpdateBalanceInfo();
		}

		protected override void OnDisappearing()
		{
			// Unfocusing the entry dismisses its keyboard before the page goes away.
			this.joinCodeEntry.Unfocus();

			base.OnDisappearing();
		}

		protected override void AttachEventHandlers()
		{
			this.ViewModel.LoadStarted += this.LoadStarted;
			this.ViewModel.LoadFinished += this.LoadFinished;
			this.ViewModel.LoadFailed += this.LoadFailed;
		}

		protected override void DetachEventHandlers()
		{
			this.ViewModel.LoadStarted -= this.LoadStarted;
			this.ViewModel.LoadFinished -= this.LoadFinished;
			this.ViewModel.LoadFailed -= this.LoadFailed;
		}

		#endregion

		#region View model event handlers

		private void LoadStarted(object sender, LoadStartedEventArgs args)
		{
			this.joinCodeEntry.Unfocus();
		}

		private async void LoadFinished(object sender, LoadFinishedEventArgs args)
		{
			// Only loads raised by the join command lead to an alert here; other contexts finish
			// silently.
			if (args.Context != this.ViewModel.JoinEventCommand)
				return;

			if (!this.ViewModel.MaxVotesReached && this.ViewModel.ShowEventBonusCoinsInfo)
			{
				await this.DisplayAlert(
					AppResources.ShowEventBonusCoinsInfoTitle,
					string.Format(AppResources.ShowEventBonusCoinsInfoMessageFormat, this.ViewModel.EventBonusCoins),
					AppResources.OK);
			}
		}

		private async void LoadFailed(object sender, LoadFailedEventArgs args)
		{
			if (args.Context == this.ViewModel.JoinEventCommand)
			{
				var httpEx = args.Failure as CloudHttpClientRequestException;
				// A 404 from the join request means the code matched no event, so a specific
				// message replaces the generic handler.
				if (httpEx != null && httpEx.StatusCode == System.Net.HttpStatusCode.NotFound)
				{
					await this.DisplayAlert(AppResources.AlertErrorTitle, AppResources.InvalidEventJoinCode, AppResources.OK);
					return;
				}
			}

			await App.HandleException(this, args.Failure);
		}

		#endregion
	}
}
