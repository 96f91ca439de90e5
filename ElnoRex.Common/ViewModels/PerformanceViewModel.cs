/*
 * Drives the page for one performance and its voting choices. Assigning Performance runs
 * UpdatePerformance, which copies the title, voting flags and choices from the model and raises
 * change notifications for the banner, website and description properties computed from it. Voting
 * state combines the passed and future flags with the inherited MaxVotesReached, and the
 * OnPropertyChanged override re-raises the dependent names when that value changes. Refreshing and
 * voting run through the inherited RefreshAsync and LoadAsync, then refetch the performance and
 * the event user details. The load hooks re-evaluate whether the refresh command can run.
 */
using Rallania.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Rallania.Forms.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using ElnoRex.Common.Models;
using ElnoRex.Common.Service;
using ElnoRex.Common.Resx;

namespace ElnoRex.Common.ViewModels
{
	public class PerformanceViewModel : EventBaseViewModel
	{
		public const int CHOICES_PER_PAGE = 20;

		#region VotingFuture Property
		public const string VotingFuturePropertyName = "VotingFuture";

		bool votingFuture = false;

		public const string ShowVotingFuturePropertyName = "ShowVotingFuture";
		#endregion

		#region VotingPassed Property
		public const string VotingPassedPropertyName = "VotingPassed";

		bool votingPassed = false;

		public const string ShowMaxVotesReachedPropertyName = "ShowMaxVotesReached";
		#endregion

		#region VotingOpen Property
		public const string VotingOpenPropertyName = "VotingOpen";
		#endregion

		#region VotingClosed Property
		public const string VotingClosedPropertyName = "VotingClosed";
		#endregion

		public bool VotingFuture
		{
			get { return votingFuture; }
			protected set
			{
				// The callback raises the properties computed from this flag so that their
				// bindings update too.
				SetProperty<bool>(ref votingFuture, value, VotingFuturePropertyName, newValue =>
				{
					OnPropertyChanged(VotingOpenPropertyName);
					OnPropertyChanged(VotingClosedPropertyName);
					OnPropertyChanged(ShowVotingFuturePropertyName);
				});
			}
		}

		public bool ShowVotingFuture
		{
			// When the vote limit is reached, the limit notice replaces the future-voting notice.
			get { return VotingFuture && !MaxVotesReached; }
		}

		public bool VotingPassed
		{
			get { return votingPassed; }
			protected set
			{
				SetProperty<bool>(ref votingPassed, value, VotingPassedPropertyName, newValue =>
				{
					OnPropertyChanged(VotingOpenPropertyName);
					OnPropertyChanged(VotingClosedPropertyName);
					OnPropertyChanged(ShowVotingFuturePropertyName);
					OnPropertyChanged(ShowMaxVotesReachedPropertyName);
				});
			}
		}

		public bool VotingOpen
		{
			// Example: not passed, not future and limit not reached gives VotingClosed false, so
			// VotingOpen is true.
			get { return !VotingClosed && !MaxVotesReached; }
		}

		public bool VotingClosed
		{
			get { return VotingPassed || VotingFuture || MaxVotesReached; }
		}

		public bool ShowMaxVotesReached
		{
			// A passed vote takes precedence, so the limit notice shows only while voting has not
			// ended.
			get { return !VotingPassed && MaxVotesReached; }
		}

		public const string HasCustomBannerPropertyName = "HasCustomBanner";

		public bool HasCustomBanner
		{
			get { return null != Performance && (null != Performance.BannerUrl || (null != Performance.Performer && null != Performance.Performer.BannerUrl)); }
		}

		public const string BannerSourcePropertyName = "BannerSource";

		public string BannerSource
		{
			get
			{
				// The performance's own banner wins over the performer's. With no performance
				// banner but a performer banner, the performer's URI is used. With neither, the
				// app's default banner is used.
				return HasCustomBanner ? null != Performance.BannerUrl ? Performance.BannerUrl.AbsoluteUri : Performance.Performer.BannerUrl.AbsoluteUri : AppStyle.DefaultBannerSource;
			}
		}

		public const string HasWebsitePropertyName = "HasWebsite";

		public bool HasWebsite
		{
			get { return null != Performance && (null != Performance.Website || (null != Performance.Performer && null != Performance.Performer.Website)); }
		}

		public const string WebsitePropertyName = "Website";

		public string Website
		{
			// Uses the same fallback order as the banner, and gives null when neither the
			// performance nor the performer has a website.
			get { return HasWebsite ? null != Performance.Website ? Performance.Website : Performance.Performer.Website : null; }
		}

		public const string HasDescriptionPropertyName = "HasDescription";

		public bool HasDescription
		{
			get { return !String.IsNullOrEmpty(Description); }
		}

		public const string DescriptionPropertyName = "Description";

		public string Description
		{
			get
			{
				if(null == Performance)
					return null;
				// When the performance has no description, the performer's is used. Performer is
				// dereferenced here without a null check.
				return Performance.Description != null ? Performance.Description : Performance.Performer.Description;
			}
		}

		#region Performance Property
		public const string PerformancePropertyName = "Performance";

		PerformanceModel performance;
		#endregion

		public PerformanceModel Performance
		{
			get { return performance; }
			protected set { SetProperty<PerformanceModel>(ref performance, value, PerformancePropertyName, newValue => UpdatePerformance(newValue)); }
		}

		protected void UpdatePerformance(PerformanceModel newValue)
		{
			if(null != newValue)
			{
				// A non-null model must carry a Performer, because its Name is read here.
				Title = newValue.Performer.Name;
				VotingPassed = newValue.VotingPassed;
				VotingFuture = newValue.VotingFuture;
				// Swaps the whole list in one bulk update instead of one notification per choice.
				Choices.ReplaceRange(newValue.Choices);
			}
			else
			{
				Title = AppResources.PerformancePageTitle;
				// With no performance, the page shows voting as not yet open.
				VotingFuture = true;
				VotingPassed = false;
				Choices.Clear();
			}
			// These properties are computed and have no setter, so they are raised by hand after
			// each change of Performance.
			OnPropertyChanged(BannerSourcePropertyName);
			OnPropertyChanged(DescriptionPropertyName);
			OnPropertyChanged(HasCustomBannerPropertyName);
			OnPropertyChanged(HasDescriptionPropertyName);
			OnPropertyChanged(HasWebsitePropertyName);
			OnPropertyChanged(WebsitePropertyName);
		}

		#region Choices Property
		public const string ChoicesPropertyName = "Choices";
		#endregion

		public ObservableBulkCollection<ChoiceModel> Choices { get; protected set; }

		public ICommand RefreshPerformanceCommand { get; protected set; }

		public PerformanceViewModel(PerformanceModel model)
		{
			Choices = new ObservableBulkCollection<ChoiceModel>();
			Title = AppResources.PerformancePageTitle;
			// Choices must exist before this assignment, because the setter's callback fills it.
			Performance = model;
			// CanExecute is false while loading, so a second refresh cannot start while one is
			// still running.
			RefreshPerformanceCommand = new Command(
				async nothing => await RefreshPerformanceAsync(),
				nothing => !IsLoading);
			UpdateBalanceInfo();
			// Recomputes the balance whenever the service publishes the current user details. The
			// message payload itself is ignored.
			MessagingCenter.Subscribe<ElnoRexService, EventUserDetailsModel>(this, "CurrentEventUserDetailsModel", (sender, balance) => UpdateBalanceInfo());
		}

		public async Task RefreshPerformanceAsync()
		{
			await RefreshAsync(async (context, more, refresh) =>
			{
				// Assigning through the setter runs UpdatePerformance. Performance must already be
				// non-null to call FetchAsync.
				Performance = await Performance.FetchAsync<PerformanceModel>();
				await RefreshEventUserDetailsAsync();
			});
		}

		public async Task RegisterVoteAsync(ChoiceModel choice, int voteCount)
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				var service = (App.Current as App).Service;
				// After registering the vote, the performance and user details are fetched again
				// so the counts and balance match the service. The choice is passed as the load
				// context.
				await service.RegisterVoteAsync(Performance, choice, voteCount);
				Performance = await Performance.FetchAsync<PerformanceModel>();
				await RefreshEventUserDetailsAsync();
			}, choice);
		}

		protected override void OnLoadStarted(object context, bool more, bool refresh)
		{
			base.OnLoadStarted(context, more, refresh);
			((Command)RefreshPerformanceCommand).ChangeCanExecute();
		}

		protected override void OnLoadFinished(object context, bool more, bool refresh)
		{
			base.OnLoadFinished(context, more, refresh);
			((Command)RefreshPerformanceCommand).ChangeCanExecute();
		}

		protected override void OnLoadFailed(object context, bool more, bool refresh, Exception failure)
		{
			// The command is re-enabled on failure as well, so the user can retry.
			base.OnLoadFailed(context, more, refresh, failure);
			((Command)RefreshPerformanceCommand).ChangeCanExecute();
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// The names raised below never match MaxVotesReachedPropertyName, so the recursion
			// stops after one level.
			if(propertyName.Equals(MaxVotesReachedPropertyName))
			{
				OnPropertyChanged(VotingOpenPropertyName);
				OnPropertyChanged(VotingClosedPropertyName);
				OnPropertyChanged(ShowMaxVotesReachedPropertyName);
				OnPropertyChanged(ShowVotingFuturePropertyName);
			}
		}
	}
}
