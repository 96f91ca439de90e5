using System;
using System.Threading.Tasks;
using Rallania.Cloud.Net;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using ElnoRex.Common.Models;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
	/// <summary>
	/// The page where a user can see a performance's details, images and choices. Based on the user's balance and whether voting is open or not,
	/// the user can also vote.
	/// </summary>
	public partial class PerformancePage : LoadablePage<PerformanceViewModel>
	{
		public PerformancePage(PerformanceModel performance)
			: base(new PerformanceViewModel(performance))
		{
		    this.InitializeComponent();

		    // Device.OnPlatform with a single action runs it only on iOS. There the back button on
		    // pushed pages shows this localized title.
		    Device.OnPlatform(() => { NavigationPage.SetBackButtonTitle(this, AppResources.BackButtonTitleIOS); });
        }

        /// <summary>
        /// Event handler triggered when the buy button is clicked.
        /// </summary>
        /// <param name="sender">Sender, a <see cref="View"/> that should be a <see cref="Button"/>.</param>
        /// <param name="args">Event argument.</param>
        protected async void OnBuyButtonClicked(object sender, EventArgs args)
        {
            // Avoid multiple presses

            var button = sender as Button;
            // The button stays disabled until the pushed page has been pushed, not until it is
            // closed. A second tap during the transition is ignored.
            button.IsEnabled = false;

            await Navigation.PushAsync(new ProductsPage());

            // Reenable button

            button.IsEnabled = true;
        }


        /// <summary>
        /// Event handler triggered when a choice is selected.
        /// </summary>
        /// <param name="sender">Sender, a <see cref="T:Xamarin.Forms.ListView" />.</param>
        /// <param name="args">Event argument.</param>
        /// <remarks>
        /// Used by the ListView defined in XAML.
        /// </remarks>
        protected async void OnChoiceSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var chosenChoice = (ChoiceModel)args.SelectedItem;

            // Setting SelectedItem to null below raises ItemSelected again with a null item. This
            // check stops that second event from voting.
            if (chosenChoice != null)
            {
                // Mark item as not selected
                ((ListView)sender).SelectedItem = null;
                
                await VoteForChoice(chosenChoice);
            }
        }

        /// <summary>
        /// Event handler triggered when the info button is clicked.
        /// </summary>
        /// <param name="sender">Sender, a <see cref="View"/> that should be a <see cref="Button"/>.</param>
        /// <param name="args">Event argument.</param>
        protected async void OnShowInfo(object sender, EventArgs args)
        {
            // Avoid multiple presses

            var button = sender as VisualElement;
            // The sender here is the transparent button laid over the banner, so disabling it
            // blocks repeated taps anywhere on the banner.
            button.IsEnabled = false;

            await Navigation.PushAsync(new PerformanceDetailsPage(ViewModel));

            // Reenable button

            button.IsEnabled = true;
        }

        /// <summary>
        /// Event handler triggered when the vote button is clicked.
        /// </summary>
        /// <param name="sender">Sender, a <see cref="View"/> that should be a <see cref="Button"/>.</param>
        /// <param name="args">Event argument.</param>
        protected async void OnVoteButtonClicked(object sender, EventArgs args)
        {
            // Avoid multiple presses

            var button = sender as Button;
            button.IsEnabled = false;

            // In the list template each button's BindingContext is the row's ChoiceModel. This is
            // how the button knows which song it votes for.
            var chosenChoice = (button.BindingContext as ChoiceModel);

            if (chosenChoice != null)
            {
                await VoteForChoice(chosenChoice);
            }

            // Reenable button

            button.IsEnabled = true;
        }

        /// <summary>
        /// Displays an action sheet with all valid votes for the user to choose from.
        /// </summary>
        /// <param name="choiceModel">Choice to be voted for.</param>
        /// <returns>An awaiteable task that supports await in the caller</returns>
        protected async Task VoteForChoice(ChoiceModel choiceModel)
        {
            // VotingOpen is read from the view model when the vote is attempted. It can be stale,
            // so when voting is closed the page alerts the user and reloads the performance rather
            // than voting.
            if (ViewModel.VotingOpen)
            {
                // The result is the text of the pressed button, so it is matched against the same
                // resource strings. Cancel, dismissal or any unmatched text leaves the amount at 0
                // and registers no vote.
                string intAmountString = await DisplayActionSheet(AppResources.ActionSheetVoteTitle, AppResources.Cancel,
                    null, AppResources.ActionSheetVote1, AppResources.ActionSheetVote5, AppResources.ActionSheetVote10,
                    AppResources.ActionSheetVote20, AppResources.ActionSheetVote50);

                // Zero stands for no valid choice. Only the listed amounts (1, 5, 10, 20 or 50)
                // are ever sent.
                int intAmount = 0;

                // Parse chosen users votes.

                if (intAmountString == AppResources.ActionSheetVote1)
                {
                    intAmount = 1;
                }
                else if (intAmountString == AppResources.ActionSheetVote5)
                {
                    intAmount = 5;
                }
                else if (intAmountString == AppResources.ActionSheetVote10)
                {
                    intAmount = 10;
                }
                else if (intAmountString == AppResources.ActionSheetVote20)
                {
                    intAmount = 20;
                }
                else if (intAmountString == AppResources.ActionSheetVote50)
                {
                    intAmount = 50;
                }

                // If the user selected a valid vote

                if (intAmount > 0)
                {
                    await ViewModel.RegisterVoteAsync(choiceModel, intAmount);
                }
            }
            else
            {
                await DisplayAlert(AppResources.AlertVotingClosedTitle, AppResources.AlertVotingClosedMessage,
                    AppResources.OK);

                // Refresh performance

                await ViewModel.RefreshPerformanceAsync();
            }
        }

        /// <summary>
        /// Attaches event handlers to view model.
        /// </summary>
        protected override void AttachEventHandlers()
		{
			// The handlers are attached and detached in pairs by the base page, so each event is
			// subscribed once while the page is active.
			ViewModel.LoadFinished += LoadFinished;
            ViewModel.LoadFailed += LoadFailed;
        }

        /// <summary>
        /// Removes event handlers from view model.
        /// </summary>
        protected override void DetachEventHandlers()
		{
			ViewModel.LoadFinished -= LoadFinished;
            ViewModel.LoadFailed -= LoadFailed;
        }

        /// <summary>
        /// Called when a load operation is successful.
        /// </summary>
        /// <param name="sender">Sender of the load.</param>
        /// <param name="args">Load event arguments</param>
        private async void LoadFinished(object sender, LoadFinishedEventArgs args)
        {
            // If we voted for a song
            var chosenChoiceModel = args.Context as ChoiceModel;
            
            // Only loads whose context is a ChoiceModel were vote registrations. Refreshes carry
            // no such context and finish without an alert.
            if(chosenChoiceModel != null)
            {
                await DisplayAlert(AppResources.AlertVotedTitle, chosenChoiceModel.SongTitle, AppResources.OK);
            }
        }

        /// <summary>
        /// Called when a load operation fails
        /// </summary>
        /// <param name="sender">Sender of the load.</param>
        /// <param name="args">Load event arguments</param>
        private async void LoadFailed(object sender, LoadFailedEventArgs args)
        {
            // Logic for insufficient coins failing. Show a message and ask user to go to products. If he refuses, do nothing

            // If we voted for a song
            var chosenChoiceModel = args.Context as ChoiceModel;

            // A failure without a ChoiceModel context was not a vote, so it goes straight to the
            // generic handler.
            if (chosenChoiceModel != null)
            {
                // If the request failed due to insufficient coins
                var exception = args.Failure as CloudHttpClientRequestException;

                // Status 412 is the only failure treated as too few coins. Any other failure,
                // including one not of this exception type, falls through to App.HandleException.
                if (exception != null && exception.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                {
                    var navigateToProducts =
                        await
                            DisplayAlert(AppResources.AlertTooFewCoinsTitle, AppResources.AlertPurchaseCoinsQuestion,
                                AppResources.Yes, AppResources.No);

                    if (navigateToProducts)
                    {
                        await Navigation.PushAsync(new ProductsPage());
                    }

                    // The return keeps a handled 412 away from the generic exception handler,
                    // whether or not the user chose to buy coins.
                    return;
                }
            }

            await App.HandleException(this, args.Failure);
        }
    }
}
