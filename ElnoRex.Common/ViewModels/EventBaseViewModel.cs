/*
 * Exposes a user's coin balance and vote usage for an event as bindable properties for
 * Xamarin.Forms views. RefreshEventUserDetailsAsync reloads user details through the app's service
 * and then calls UpdateBalanceInfo. That method copies values from the service's current event and
 * user-details models, using zero when a model is null, and then builds a localized summary
 * string. The setters also raise notifications for the computed totals and recompute
 * MaxVotesReached, so bound views refresh derived values that have no backing field.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ElnoRex.Common.Models;
using ElnoRex.Common.Resx;
using Rallania.Forms.ViewModels;

namespace ElnoRex.Common.ViewModels
{
	public class EventBaseViewModel : LoadableViewModel
	{
		public const string TotalCoinsPropertyName = "TotalCoins";
		public const string TotalEventCoinsPropertyName = "TotalEventCoins";

		public const string CoinsPropertyName = "Coins";
		int coins;

		public const string EventCoinsPropertyName = "EventCoins";
		int eventCoins;

		public const string EventBonusCoinsPropertyName = "EventBonusCoins";
		int eventBonusCoins;

		public const string HasEventBonusCoinsPropertyName = "HasEventBonusCoins";
		bool hasEventBonusCoins;

		public const string ShowEventBonusCoinsInfoPropertyName = "ShowEventBonusCoinsInfo";

		public const string VoteCountPropertyName = "VoteCount";
		int voteCount;

		public const string MaxVoteCountPropertyName = "MaxVoteCount";
		int maxVoteCount;

		public const string MaxVotesReachedPropertyName = "MaxVotesReached";
		bool maxVotesReached;

		public const string BalanceSummaryPropertyName = "BalanceSummary";
		string balanceSummary;

		public EventBaseViewModel() { }

		async public Task RefreshEventUserDetailsAsync()
		{
			// Requires Application.Current to be the App type; otherwise the cast yields null and
			// reading Service throws.
			var service = (Application.Current as App).Service;

			await service.LoadEventUserDetailsAsync();

			UpdateBalanceInfo();
		}

		public void UpdateBalanceInfo()
		{
			var service = (Application.Current as App).Service;
			var eventModel = service.CurrentEventModel;
			var eventUserDetailsModel = service.CurrentEventUserDetailsModel;

			MaxVoteCount = eventModel == null ? 0 : eventModel.MaxVoteCount;
			Coins = eventUserDetailsModel == null ? 0 : eventUserDetailsModel.Coins;
			EventBonusCoins = eventUserDetailsModel == null ? 0 : eventUserDetailsModel.EventBonusCoins;
			// Reads the EventBonusCoins value assigned on the line above, so these two lines must
			// keep their order.
			HasEventBonusCoins = EventBonusCoins > 0;
			EventCoins = eventUserDetailsModel == null ? 0 : eventUserDetailsModel.EventCoins;
			VoteCount = eventUserDetailsModel == null ? 0 : eventUserDetailsModel.VoteCount;

			// Runs last because the summary reads the totals and vote counts that were just
			// assigned.
			UpdateBalanceSummary();
		}

		protected void UpdateBalanceSummary()
		{
			string balanceSummary;

			// Example: Coins 10, EventCoins 3 and EventBonusCoins 2 give TotalEventCoins 5 and
			// TotalCoins 15, so the format that includes event coins is used.
			if (TotalEventCoins > 0)
			{
				balanceSummary = string.Format(AppResources.BalanceSummaryWithEventLabelTextFormat, TotalCoins, TotalEventCoins);
			}
			else
			{
				balanceSummary = string.Format(AppResources.BalanceSummaryLabelTextFormat, TotalCoins, TotalEventCoins);
			}

			// A MaxVoteCount of zero adds no vote text. With MaxVoteCount 5 and VoteCount 3, the
			// text for 2 remaining votes is appended. With VoteCount 5 or more, the whole summary
			// is replaced, so the coin text is dropped.
			if (MaxVoteCount > 0)
			{
				var votesRemaining = MaxVoteCount - VoteCount;

				if (votesRemaining > 0)
				{
					balanceSummary = string.Format("{0} {1}", balanceSummary, string.Format(AppResources.BalanceSummaryRemainingVotesLabelTextFormat, votesRemaining));
				}
				else
				{
					balanceSummary = AppResources.MaxVotesReachedLabelText;
				}
			}

			BalanceSummary = balanceSummary;
		}

		public int TotalCoins
		{
			// Counts event and bonus coins as well as regular coins.
			get { return Coins + TotalEventCoins; }
		}

		public int TotalEventCoins
		{
			get { return EventCoins + EventBonusCoins; }
		}

		public int Coins
		{
			get { return coins; }
			private set
			{
				// TotalCoins has no setter, so its change notification is raised from here.
				SetProperty(ref coins, value, CoinsPropertyName, (newValue) =>
				{
					OnPropertyChanged(TotalCoinsPropertyName);
				});
			}
		}

		public int EventCoins
		{
			get { return eventCoins; }
			private set
			{
				SetProperty(ref eventCoins, value, EventCoinsPropertyName, (newValue) =>
				{
					OnPropertyChanged(TotalCoinsPropertyName);
					OnPropertyChanged(TotalEventCoinsPropertyName);
				});
			}
		}

		public int EventBonusCoins
		{
			get { return eventBonusCoins; }
			private set
			{
				SetProperty(ref eventBonusCoins, value, EventBonusCoinsPropertyName, (newValue) =>
				{
					OnPropertyChanged(TotalCoinsPropertyName);
					OnPropertyChanged(TotalEventCoinsPropertyName);
				});
			}
		}

		public bool HasEventBonusCoins
		{
			get { return hasEventBonusCoins; }
			private set
			{
				SetProperty(ref hasEventBonusCoins, value, HasEventBonusCoinsPropertyName, (newValue) =>
				{
					OnPropertyChanged(ShowEventBonusCoinsInfoPropertyName);
				});
			}
		}

		/// <summary>
		/// Has no field of its own; its notification comes from the HasEventBonusCoins setter.
		/// </summary>
		public bool ShowEventBonusCoinsInfo
		{
			get { return HasEventBonusCoins; }
		}

		public int VoteCount
		{
			get { return voteCount; }
			private set
			{
				SetProperty(ref voteCount, value, VoteCountPropertyName, (newValue) =>
				{
					// Both this setter and the MaxVoteCount setter recompute the flag, so the
					// result does not depend on which value UpdateBalanceInfo assigns first.
					MaxVotesReached = MaxVoteCount > 0 && newValue >= MaxVoteCount;
					OnPropertyChanged(TotalCoinsPropertyName);
				});
			}
		}

		public int MaxVoteCount
		{
			get { return maxVoteCount; }
			private set
			{
				SetProperty(ref maxVoteCount, value, MaxVoteCountPropertyName, (newValue) =>
				{
					MaxVotesReached = MaxVoteCount > 0 && VoteCount >= MaxVoteCount;
					OnPropertyChanged(TotalCoinsPropertyName);
				});
			}
		}

		public bool MaxVotesReached
		{
			get { return maxVotesReached; }
			private set
			{
				SetProperty(ref maxVotesReached, value, MaxVotesReachedPropertyName);
			}
		}

		public string BalanceSummary
		{
			get { return balanceSummary; }
			// Protected so derived view models can publish their own summary text.
			protected set
			{
				SetProperty(ref balanceSummary, value, BalanceSummaryPropertyName);
			}
		}
	}
}
