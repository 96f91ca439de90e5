/*
 * These tests check the drawer's navigation rules. Event and Balance send an anonymous user back
 * to the Account page with an alert, while a logged-in user's pages keep their state until
 * log-out. AssertAskedToLogIn is shared with the account tests so that the same check runs after
 * log-out.
 */
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class DrawerJobTests
	{
		static string Title(string title) => "== " + title + " ==";

		/// <summary>
		/// Event and Balance each ask the anonymous user to log in and fall back to Account.
		/// </summary>
		internal static void AssertAskedToLogIn(RunningApp app)
		{
			foreach (var item in new[] { AppResources.EventMenuItemLabel, AppResources.BalanceMenuItemLabel })
			{
				Steps.Open(app, item);
				var shown = app.Phone.WaitFor("-- " + AppResources.AlertNamedUsersOnlyTitle + " --\n" + AppResources.AlertNamedUsersOnlyMessage);
				Assert.StartsWith(Title(AppResources.AppName), shown);
				app.Phone.Answer(AppResources.OK);
				// The Account page is recognised by the welcome title together with the log-in
				// button, which shows the anonymous form.
				app.Phone.WaitFor(screen => screen.StartsWith(Title(AppResources.WelcomePageTitle)) && screen.Contains("[" + AppResources.LogInButtonText + "]"), null, "the Account page");
			}
		}

		[Fact]
		public void Event_and_balance_ask_an_anonymous_user_to_log_in()
		{
			using (var app = new RunningApp())
			{
				app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]");
				AssertAskedToLogIn(app);
			}
		}

		[Fact]
		public void A_logged_in_user_gets_each_page_kept_until_log_out()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				// The join code is typed but never submitted, so it only survives if the Event
				// page object itself is kept while the user visits the other pages.
				var code = "{" + AppResources.EventJoinCodeEntryPlaceHolder + ": KEPT}";
				app.Phone.Type(AppResources.EventJoinCodeEntryPlaceHolder, "KEPT");
				Steps.Open(app, AppResources.BalanceMenuItemLabel);
				app.Phone.WaitFor(Title(AppResources.BalancePageTitle));
				Steps.Open(app, AppResources.AboutMenuItemLabel);
				app.Phone.WaitFor(Title(AppResources.AboutPageTitle));
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				app.Phone.WaitFor(Title(AppResources.AccountPageTitle));
				Steps.Open(app, AppResources.EventMenuItemLabel);
				Assert.Contains(code, app.Phone.WaitFor(Title(AppResources.EventPageTitle)));

				Steps.LogOut(app);
				Steps.LogIn(app, email);
				// Logging out and back in builds fresh pages, so the unsent code must be gone.
				Assert.DoesNotContain(code, app.Phone.Screen());
			}
		}
	}
}
