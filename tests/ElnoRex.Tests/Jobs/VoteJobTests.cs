using System;
using System.Linq;
using ElnoRex.Common.Resx;
using ElnoRex.Common.Views;
using ElnoRex.Tests.Droid;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class VoteJobTests : StoreTests
	{
		[Fact]
		public void Votes_for_a_song_and_the_balance_and_scores_follow()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				VoteSteps.OpenPerformance(app, "LANTERN", "Lantern Quartet");
				phone.WaitFor("Blue Corner | [" + AppResources.VoteButtonText + "]");
				var before = VoteSteps.VotesFor("Blue Corner");

				phone.Tap("Blue Corner");
				phone.WaitFor("-- " + AppResources.ActionSheetVoteTitle + " --");
				phone.Answer(AppResources.ActionSheetVote5);
				Assert.Contains("Blue Corner", phone.WaitFor("-- " + AppResources.AlertVotedTitle + " --"));
				phone.Answer(AppResources.OK);
				phone.WaitFor(string.Format(AppResources.BalanceSummaryLabelTextFormat, 0) + " " + string.Format(AppResources.BalanceSummaryRemainingVotesLabelTextFormat, 15));
				Assert.Equal(before + 5, VoteSteps.VotesFor("Blue Corner"));

				phone.Refresh();
				Assert.DoesNotContain("-- ", phone.WaitFor(screen => !screen.Contains("(refreshing)")));

				phone.Tap("");
				phone.WaitFor(AppResources.VisitPerformanceWebsite);
				phone.Tap(AppResources.VisitPerformanceWebsite);
				Assert.Contains("https://example.com/performers/quartet", phone.Opened);
			}
		}

		[Theory]
		[InlineData("LANTERN", "Iris Vale", "Still Water", "VotingFutureLabelText")]
		[InlineData("RIVER3", "Amber Lanes", "Paper Lanterns", "VotingPassedLabelText")]
		public void Voting_not_open_shows_its_label_and_takes_no_vote(string code, string performer, string song, string label)
		{
			using (var app = new RunningApp())
			{
				VoteSteps.OpenPerformance(app, code, performer);
				var screen = app.Phone.WaitFor(AppResources.ResourceManager.GetString(label, AppResources.Culture));
				Assert.DoesNotContain("[" + AppResources.VoteButtonText + "]", screen);
				Assert.Contains("is disabled", Assert.Throws<InvalidOperationException>(() => app.Phone.Tap(song)).Message);
			}
		}

		[Fact]
		public void Too_few_coins_offers_the_products_page()
		{
			using (var app = new RunningApp())
			{
				VoteSteps.OpenPerformance(app, "LANTERN", "Lantern Quartet");
				app.Phone.WaitFor("Half Past Two | [");
				app.Phone.Tap("Half Past Two");
				app.Phone.WaitFor("-- " + AppResources.ActionSheetVoteTitle + " --");
				app.Phone.Answer(AppResources.ActionSheetVote10);
				Assert.Contains(AppResources.AlertPurchaseCoinsQuestion, app.Phone.WaitFor("-- " + AppResources.AlertTooFewCoinsTitle + " --"));
				app.Phone.Answer(AppResources.Yes);
				app.Phone.WaitFor("== " + AppResources.ProductsPageTitle + " ==");
			}
		}

		[Fact]
		public void Max_votes_reached_closes_voting_before_the_not_yet_open_label()
		{
			using (var app = new RunningApp())
			{
				VoteSteps.OpenPerformance(app, "LANTERN", "Lantern Quartet");
				VoteSteps.Buy(app, "A pack of 25 votes");
				VoteSteps.Vote(app, "Blue Corner", AppResources.ActionSheetVote20);
				Assert.DoesNotContain("[" + AppResources.VoteButtonText + "]", app.Phone.WaitFor(AppResources.MaxVotesReachedLabelText));

				app.Phone.Back();
				app.Phone.WaitFor("== Jazz at the Lantern ==");
				app.Phone.Tap("Iris Vale");
				Assert.DoesNotContain(AppResources.VotingFutureLabelText, app.Phone.WaitFor(AppResources.MaxVotesReachedLabelText));
			}
		}
	}

	/// <summary>
	/// Tests that may have the store pay: each starts and ends with a fresh store.
	/// </summary>
	public abstract class StoreTests : IDisposable
	{
		protected StoreTests()
		{
			CrossInAppBilling.Reset();
		}

		public void Dispose()
		{
			CrossInAppBilling.Reset();
		}
	}

	/// <summary>
	/// Steps of the voting and buying jobs, driven as a user drives the app.
	/// </summary>
	static class VoteSteps
	{
		/// <summary>
		/// From the start: signs up a new user, joins the event and opens the performance.
		/// </summary>
		public static void OpenPerformance(RunningApp app, string code, string performer)
		{
			Steps.SignUp(app, Steps.NewEmail());
			Steps.Join(app, code);
			app.Phone.Tap(performer);
		}

		/// <summary>
		/// On a Performance page with voting open: votes for the song and answers the "voted" alert.
		/// </summary>
		public static void Vote(RunningApp app, string song, string amount)
		{
			app.Phone.WaitFor(song + " | [" + AppResources.VoteButtonText + "]");
			app.Phone.Tap(song);
			app.Phone.WaitFor("-- " + AppResources.ActionSheetVoteTitle + " --");
			app.Phone.Answer(amount);
			app.Phone.WaitFor("-- " + AppResources.AlertVotedTitle + " --");
			app.Phone.Answer(AppResources.OK);
		}

		/// <summary>
		/// On a page with a Buy button: opens the products page, has the store pay and buys the
		/// product; ends back on the page.
		/// </summary>
		public static void Buy(RunningApp app, string product)
		{
			app.Phone.Tap(AppResources.BuyButtonText);
			app.Phone.WaitFor(screen => screen.Contains(product) && !screen.Contains("(busy)"));
			CrossInAppBilling.PayNextPurchase();
			app.Phone.Tap(product);
			app.Phone.WaitFor("-- " + AppResources.AlertProductPurchasedTitle + " --");
			app.Phone.Answer(AppResources.OK);
			app.Phone.WaitFor(screen => !screen.Contains("== " + AppResources.ProductsPageTitle + " =="));
		}

		/// <summary>
		/// The votes a song of the open Performance page has, as the page last loaded them.
		/// </summary>
		public static int VotesFor(string song)
		{
			var page = (PerformancePage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
			return page.ViewModel.Choices.Single(choice => choice.SongTitle == song).VoteCount ?? 0;
		}
	}
}
