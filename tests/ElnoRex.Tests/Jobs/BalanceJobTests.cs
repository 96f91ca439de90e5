/*
 * These tests cover the balance page: how the coin count changes after a purchase and after votes,
 * the vote history rows newest first across more than one page, and pull-to-refresh. The second
 * test calls the service's LoadVotesAsync directly against a local HTTP listener that serves an
 * empty page with a "next" link. This checks that an empty page does not stop the vote history
 * from loading the following page.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Plugin.InAppBilling;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class BalanceJobTests : StoreTests
	{
		/// <summary>
		/// Keeps only the vote rows: list lines ("- ") that contain the balance unit column. Other
		/// list lines on the screen are ignored.
		/// </summary>
		static string[] Rows(string screen) => screen.Split('\n').Where(line => line.StartsWith("- ") && line.Contains(" | " + AppResources.BalanceUnitLabelText + " | ")).ToArray();

		[Fact]
		public void Shows_the_coins_and_the_votes_newest_first_paged_and_refreshable()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Join(app, "RIVER3");
				Steps.Open(app, AppResources.BalanceMenuItemLabel);
				phone.WaitFor(string.Format(AppResources.BalanceLabelTextFormat, 0));
				VoteSteps.Buy(app, "A pack of 25 votes");
				// Buying the 25-vote pack moves the shown balance from 0 to 35.
				phone.WaitFor(string.Format(AppResources.BalanceLabelTextFormat, 35));

				Steps.Open(app, AppResources.EventMenuItemLabel);
				phone.WaitFor("Cobalt Choir");
				phone.Tap("Cobalt Choir");
				for (var i = 0; i < 20; i++)
					VoteSteps.Vote(app, "Evensong", AppResources.ActionSheetVote1);
				VoteSteps.Vote(app, "Static Hymn", AppResources.ActionSheetVote1);

				Steps.Open(app, AppResources.BalanceMenuItemLabel);
				// Twenty-one rows are one more than the page size of 20 used in the next test, so
				// all rows showing means the second page was loaded. After 21 votes the balance
				// reads 24, not 14, which fits the event's bonus coins being used before the
				// purchased ones.
				var rows = Rows(phone.WaitFor(screen => Rows(screen).Length == 21, null, "21 votes"));
				Assert.Contains(string.Format(AppResources.BalanceLabelTextFormat, 24), phone.Screen());
				// The last vote cast is the first row and the first vote is the last row, so rows
				// run newest first.
				Assert.EndsWith("Riverside Festival, Cobalt Choir, Static Hymn", rows[0]);
				Assert.EndsWith("Riverside Festival, Cobalt Choir, Evensong", rows[20]);

				phone.Refresh();
				phone.WaitFor(screen => !screen.Contains("(refreshing)") && Rows(screen).Length == 21, null, "21 votes refreshed");
			}
		}

		[Fact]
		public async Task LoadVotesAsync_skips_an_empty_page_that_links_to_more()
		{
			using (var app = new RunningApp())
			using (var empty = new HttpListener())
			{
				VoteSteps.OpenPerformance(app, "LANTERN", "Sofia Moreno Trio");
				VoteSteps.Vote(app, "Marea", AppResources.ActionSheetVote1);

				// Binding to port 0 lets the operating system pick a free loopback port. The
				// listener is stopped again so that HttpListener can bind the same port.
				var free = new TcpListener(IPAddress.Loopback, 0);
				free.Start();
				var address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
				free.Stop();
				empty.Prefixes.Add(address);
				empty.Start();
				var page = empty.GetContextAsync().ContinueWith(context =>
				{
					var response = context.Result.Response;
					// The empty page links on to the real endpoint's vote list, so following the
					// link should reach the one vote cast above.
					response.AddHeader("Link", "<" + Environment.GetEnvironmentVariable("ELNOREX_API_ENDPOINT") + "/v1/users/me/votes?limit=20>; rel=\"next\"");
					response.ContentType = "application/json";
					var body = System.Text.Encoding.UTF8.GetBytes("[]");
					response.OutputStream.Write(body, 0, body.Length);
					response.Close();
				});

				var service = ((ElnoRex.Common.App)Xamarin.Forms.Application.Current).Service;
				var next = await service.LoadVotesAsync(new Uri(address + "votes"), 20);
				await page;

				// A null result means no further page is linked. The single stored vote shows the
				// empty page was skipped without clearing what the real page returned.
				Assert.Null(next);
				Assert.Equal("Marea", Assert.Single(service.CurrentUserVotes).SongTitle);
			}
		}
	}
}
