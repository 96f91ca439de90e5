/*
 * These tests cover the event page: joining by code, rejected and empty codes, leaving an event,
 * pull-to-refresh, the balance summary line, and the event details with the website link.
 * VoteElsewhere posts votes straight to the backend with a token for the current user, so the
 * phone only learns of them when it refreshes. Expected times are built with Local from UTC times
 * of day, and expected balance lines are built with Balance from the same resource formats the app
 * uses.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using ElnoRex.Common.Resx;
using ElnoRex.Common.Views;
using ElnoRex.Tests.Droid;
using Xamarin.Forms;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class EventJobTests : StoreTests
	{
		static string[] Lines(string screen, string start) => screen.Split('\n').Where(line => line.StartsWith(start)).ToArray();

		/// <summary>
		/// With event coins, the longer format shows both totals. Without them, only the coins are
		/// shown. Both are followed by the remaining votes, for example Balance(10, 10, 100) shows
		/// 10 coins, 10 of the event's, and 100 votes left.
		/// </summary>
		static string Balance(int coins, int eventCoins, int votesLeft) =>
			(eventCoins > 0 ? string.Format(AppResources.BalanceSummaryWithEventLabelTextFormat, coins, eventCoins) : string.Format(AppResources.BalanceSummaryLabelTextFormat, coins))
			+ " " + string.Format(AppResources.BalanceSummaryRemainingVotesLabelTextFormat, votesLeft);

		/// <summary>
		/// A time of today's seed (UTC) as the phone shows it.
		/// </summary>
		static string Local(int hours, int minutes) => DateTime.UtcNow.Date.Add(new TimeSpan(hours, minutes, 0)).ToLocalTime().ToString("HH:mm");

		/// <summary>
		/// The logged-in user votes from another device: the backend changes, the phone does not know.
		/// </summary>
		static void VoteElsewhere(string eventId, string performanceId, string songId, int votes)
		{
			var sub = ((ElnoRex.Common.App)Application.Current).Service.CurrentUser.UserId;
			// Encodes a claims object that holds only "sub" as base64url: standard Base64 with the
			// padding removed and "+" and "/" replaced by "-" and "_".
			var claims = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"sub\":\"" + sub + "\"}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			var request = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("ELNOREX_API_ENDPOINT") + "/v1/users/me/votes")
			{
				Content = new StringContent($"{{\"eventId\":\"{eventId}\",\"performanceId\":\"{performanceId}\",\"songId\":\"{songId}\",\"voteCount\":{votes}}}", Encoding.UTF8, "application/json"),
			};
			// The token has three dot-separated parts, with the claims in the middle, like a JSON
			// Web Token.
			request.Headers.Add("Rallania-Cloud-Token", "device." + claims + ".signature");
			using (var http = new HttpClient())
				http.Send(request).EnsureSuccessStatusCode();
		}

		[Fact]
		public void Joins_an_event_by_its_code()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				phone.Type(AppResources.EventJoinCodeEntryPlaceHolder, "RIVER3");
				phone.Tap(AppResources.EventJoinButtonText);
				Assert.Contains(string.Format(AppResources.ShowEventBonusCoinsInfoMessageFormat, 10), phone.WaitFor("-- " + AppResources.ShowEventBonusCoinsInfoTitle + " --"));
				phone.Answer(AppResources.OK);

				// 24 performances, 20 a page: the rest load as the 20th row shows.
				var screen = phone.WaitFor(s => Lines(s, "- ").Length == 24 && !s.Contains("(busy)"), null, "24 performances");
				Assert.StartsWith("== Riverside Festival ==\ntoolbar: [" + AppResources.EventLeaveButtonText + "]\nThree days of music on two stages by the river.\n", screen);
				Assert.Contains(Balance(10, 10, 100), screen);
				var headers = Lines(screen, "# ");
				// Nine section headers fall into three groups of three that share a first column.
				Assert.Equal(9, headers.Length);
				Assert.Equal(3, headers.Select(header => header.Split(" | ")[0]).Distinct().Count());
				for (var i = 0; i < headers.Length; i++)
					Assert.Equal(headers[i - i % 3].Split(" | ")[0] + new[] { " | Main Stage", " | River Stage", "" }[i % 3], headers[i]);
				// The first header is followed directly by its performance row, with start and end
				// converted to local time.
				Assert.Contains(headers[0] + "\n- Amber Lanes | " + Local(12, 0) + " | " + AppResources.UntilTime + " | " + Local(12, 45) + "\n", screen);
				Assert.EndsWith(headers[8] + "\n- The Grove | " + Local(17, 30) + " | " + AppResources.UntilTime + " | " + Local(18, 0), screen);

				var page = (EventPage)((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage;
				Assert.Equal("https://example.com/events/riverside-fest.jpg", page.ViewModel.BannerSource);
			}
		}

		[Fact]
		public void An_empty_or_unknown_code_joins_nothing()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				var join = "[" + AppResources.EventJoinButtonText + "]";
				// The join button starts out disabled. After typing only spaces and pressing
				// Return on the entry, it is still disabled, so a blank code is never sent.
				Assert.Contains(join + " (disabled)", phone.Screen());
				phone.Type(AppResources.EventJoinCodeEntryPlaceHolder, "   ");
				phone.Return(AppResources.EventJoinCodeEntryPlaceHolder);
				Assert.Contains(join + " (disabled)", phone.Screen());

				phone.Type(AppResources.EventJoinCodeEntryPlaceHolder, "NOSUCHCODE");
				phone.Tap(AppResources.EventJoinButtonText);
				var alert = phone.WaitFor("-- " + AppResources.AlertErrorTitle + " --");
				Assert.EndsWith(AppResources.InvalidEventJoinCode + "\n(" + AppResources.OK + ")", alert);
				phone.Answer(AppResources.OK);
				// Waits until no alert marker is left on screen, so the page behind the alert is
				// read and not the alert itself.
				var screen = phone.WaitFor(s => !s.Contains("-- "), null, "no alert");
				Assert.StartsWith("== " + AppResources.EventPageTitle + " ==\ntoolbar: [" + AppResources.EventLeaveButtonText + "] (disabled)\n", screen);
			}
		}

		[Fact]
		public void Leaves_the_event()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Join(app, "LANTERN");
				phone.Tap(AppResources.EventLeaveButtonText);
				var screen = phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
				// After leaving, the whole page is just the join form. The last code stays in the
				// entry and the leave button is disabled.
				Assert.Equal("== " + AppResources.EventPageTitle + " ==\ntoolbar: [" + AppResources.EventLeaveButtonText + "] (disabled)\n{"
					+ AppResources.EventJoinCodeEntryPlaceHolder + ": LANTERN}\n[" + AppResources.EventJoinButtonText + "]", screen);
			}
		}

		[Fact]
		public void Pull_to_refresh_shows_what_changed_elsewhere()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Join(app, "RIVER3");
				phone.WaitFor(s => Lines(s, "- ").Length == 24, null, "24 performances");
				VoteElsewhere("riverside-fest", "rf-02", "cobalt-1", 10);
				// The balance has not changed yet, because the votes cast elsewhere have not
				// reached the phone.
				Assert.Contains(Balance(10, 10, 100), phone.Screen());

				// After this refresh, 10 votes have used up the event's 10 bonus coins, which
				// leaves 0 coins and 90 votes.
				phone.Refresh();
				// The bonus coins are spent: no coins of the event remain.
				var screen = phone.WaitFor(s => !s.Contains("(refreshing)") && s.Contains(Balance(0, 0, 90)) && Lines(s, "- ").Length == 24, null, "the refreshed event");
				// No alert may appear during the refresh.
				Assert.DoesNotContain("-- ", screen);
			}
		}

		[Fact]
		public void The_balance_line_counts_all_coins_and_gives_way_when_the_votes_are_used_up()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Join(app, "LANTERN");
				Steps.Open(app, AppResources.BalanceMenuItemLabel);
				VoteSteps.Buy(app, "A pack of 25 votes");
				Steps.Open(app, AppResources.EventMenuItemLabel);
				// The 25-vote pack adds 35 coins to the event's 5, which makes 40 coins with 20
				// votes left.
				phone.WaitFor(Balance(40, 5, 20));

				VoteElsewhere("lantern-jazz", "lj-1", "quartet-1", 20);
				phone.Refresh();
				var screen = phone.WaitFor(s => !s.Contains("(refreshing)") && s.Contains(AppResources.MaxVotesReachedLabelText), null, "max votes reached");
				// Twenty votes elsewhere use up all 20 remaining votes and leave 20 coins. The
				// max-votes text must replace the summary that would otherwise show those 20
				// coins.
				Assert.DoesNotContain(string.Format(AppResources.BalanceSummaryLabelTextFormat, 20), screen);
			}
		}

		[Theory]
		[InlineData("RIVER3", "Riverside Park", 11, 0, 23, 0, "https://example.com/riverside-fest")]
		[InlineData("LANTERN", "The Lantern", 19, 0, 23, 30, "https://example.com/lantern-jazz")]
		public void Shows_the_event_details_and_opens_its_website(string code, string venue, int startHours, int startMinutes, int endHours, int endMinutes, string website)
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Join(app, code);
				// Taps the element with an empty label, which opens the details page checked
				// below.
				phone.Tap("");
				var screen = phone.WaitFor(AppResources.VisitEventWebsite);
				var lines = screen.Split('\n');
				// Details page lines in order: title, venue, start date and time, then the end. A
				// one-day event shows the end as "until" plus the time on two lines, while a
				// longer event shows the end as one date-and-time line.
				Assert.Equal(venue, lines[1]);
				Assert.EndsWith(", " + Local(startHours, startMinutes), lines[2]);
				// One day: "until" and the end time; more days: the end's date and time.
				if (code == "LANTERN")
					Assert.Equal(new[] { AppResources.UntilTime, Local(endHours, endMinutes) }, lines.Skip(3).Take(2));
				else
					Assert.Matches(@"^\d\d \S+ \d{4}, " + Local(endHours, endMinutes) + "$", lines[3]);

				phone.Tap(AppResources.VisitEventWebsite);
				Assert.Equal(website, phone.Opened.Last());
			}
		}
	}
}
