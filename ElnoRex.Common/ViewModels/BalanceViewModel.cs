using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ElnoRex.Common.Models;
using ElnoRex.Common.Resx;
using Rallania.Forms.ViewModels;
using Rallania.Purchases.Models;
using Xamarin.Forms;
using PurchaseModel = Rallania.Purchases.Models.PurchaseModel;
using ElnoRex.Common.Service;

namespace ElnoRex.Common.ViewModels
{
    /// <summary>
    /// Balance view model.
    /// </summary>
    public class BalanceViewModel : LoadableViewModel
    {
        /// <summary>
        /// Page size passed to every LoadVotesAsync call, so first load, load more and refresh all
        /// request 20 votes per page.
        /// </summary>
        public const int VOTES_PER_PAGE = 20;
        /// <summary>
        /// Metadata for <see cref="Coins"/>.
        /// </summary>
        public const string CoinsPropertyName = "Coins";

        /// <summary>
        /// Gets or sets the coins.
        /// </summary>
        /// <value>The coins.</value>
        public int Coins
        {
            get { return coins; }
            set
            {
                // The callback raises a change for BalanceLabel because that label is formatted
                // from Coins and has no backing field of its own.
                SetProperty<int>(ref coins, value, CoinsPropertyName, (newValue) =>
                {
                    OnPropertyChanged(BalanceLabelPropertyName);
                });
            }
        }
        private int coins;

        /// <summary>
        /// Metadata for <see cref="BalanceLabel"/>.
        /// </summary>
        public const string BalanceLabelPropertyName = "BalanceLabel";

        /// <summary>
        /// Gets balance text.
        /// </summary>
        /// <value>The balance text.</value>
        public string BalanceLabel
        {
            get { return string.Format(AppResources.BalanceLabelTextFormat, Coins); }
        }

        public const string VotesPropertyName = "Votes";

        public ObservableCollection<VoteModel> Votes
        {
            // Returns the service's shared collection, so every page load changes the list bound
            // to this view without the view model copying it.
            get { return (Application.Current as App).Service.CurrentUserVotes; }
        }

        public bool IsLastVote(VoteModel voteModel)
        {
            ObservableCollection<VoteModel> votes = Votes;
            // Compares against the last index, so a vote not in the list (-1) is still treated as
            // last when the list is empty.
            return votes != null && votes.IndexOf(voteModel) == votes.Count - 1;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="BalanceViewModel"/> class.
        /// </summary>
        public BalanceViewModel()
        {
            Title = AppResources.BalancePageTitle;
            ElnoRexService service = (Application.Current as App).Service;
            // The balance follows the service's user: a fresh fetch, a purchase or a logout.
            Coins = service.CurrentUser == null ? 0 : service.CurrentUser.Coins;
            MessagingCenter.Subscribe<ElnoRexService, UserModel>(this, "CurrentUser", (sender, user) => Coins = user == null ? 0 : user.Coins);
            RefreshVotesCommand = new Command(async (nothing) =>
            {
                await RefreshVotesAsync();
            }, (nothing) =>
            {
                // Refresh is only allowed while no load is running; the load hooks below call
                // ChangeCanExecute so the UI queries this again.
                return !IsLoading;
            });
        }

        #region Balance Lifecycle

        private int CurrentPage
        {
            get;
            set;
        }

        private int LoadingPage
        {
            get;
            set;
        }

        #endregion
        #region Vote Lifecycle


        /// <summary>
        /// Loads the fresh votes.
        /// </summary>
        /// <returns>The fresh votes async.</returns>
        public async Task LoadVotesAsync()
        {
            // Clearing NextPageUri first makes the service start from the first page instead of
            // continuing after the last one loaded.
            NextPageUri = null;
            await LoadAsync(LoadVotesAsync);
        }

        private async Task LoadVotesAsync(object context, bool more, bool refresh)
        {
            ElnoRexService service = (Application.Current as App).Service;
            // Votes spend coins, so the user is fetched again before the votes are shown.
            await service.RefreshUserAsync();
            NextPageUri = await service.LoadVotesAsync(NextPageUri, VOTES_PER_PAGE);
        }

        /// <summary>
        /// Loads the next page of votes.
        /// </summary>
        /// <returns>The more votes async.</returns>
        public async Task LoadMoreVotesAsync()
        {
            // NextPageUri is left as it is here, so the service continues from the page after the
            // last one loaded.
            await LoadMoreAsync(LoadMoreVotesAsync);
        }

        private async Task LoadMoreVotesAsync(object context, bool more, bool refresh)
        {
            ElnoRexService service = (Application.Current as App).Service;
            NextPageUri = await service.LoadVotesAsync(NextPageUri, VOTES_PER_PAGE);
        }

        public System.Windows.Input.ICommand RefreshVotesCommand
        {
            get;
            protected set;
        }

        public async Task RefreshVotesAsync()
        {
            // As with the first load, clearing NextPageUri makes the refresh start again from the
            // first page.
            NextPageUri = null;
            await RefreshAsync(RefreshVotesAsync);
        }

        private async Task RefreshVotesAsync(object context, bool more, bool refresh)
        {
            ElnoRexService service = (Application.Current as App).Service;
            // Votes spend coins, so the user is fetched again before the votes are shown.
            await service.RefreshUserAsync();
            NextPageUri = await service.LoadVotesAsync(NextPageUri, VOTES_PER_PAGE);
        }

        protected override void OnLoadStarted(object context, bool more, bool refresh)
        {
            base.OnLoadStarted(context, more, refresh);

            ((Command)RefreshVotesCommand).ChangeCanExecute();
        }

        protected override void OnLoadFinished(object context, bool more, bool refresh)
        {
            // CurrentPage is updated before the base handler runs, so anything that runs in that
            // handler already sees the new page.
            CurrentPage = LoadingPage;

            base.OnLoadFinished(context, more, refresh);

            ((Command)RefreshVotesCommand).ChangeCanExecute();
        }

        protected override void OnLoadFailed(object context, bool more, bool refresh, Exception failure)
        {
            base.OnLoadFailed(context, more, refresh, failure);

            ((Command)RefreshVotesCommand).ChangeCanExecute();
        }

        #endregion
    }
}
