/*
 * An end-to-end test that signs up a new user, saves a first and last name on the account page,
 * dismisses the saved alert, then restarts and checks that both names are shown again. Screens are
 * matched as text: bracketed labels for buttons, "-- title --" for alerts, "== title ==" for pages
 * and "{label: value}" for filled entries.
 */
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class ProfileJobTests
	{
		[Fact]
		public void Saved_names_show_the_saved_alert_and_come_back_after_a_restart()
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				// Waits until the save button is shown and no "(busy)" marker remains, so typing
				// starts only once the page has settled.
				app.Phone.WaitFor(screen => screen.Contains("[" + AppResources.SaveProfileButtonText + "]") && !screen.Contains("(busy)"));
				app.Phone.Type(AppResources.FirstNameEntryPlaceHolder, "Ada");
				app.Phone.Type(AppResources.LastNameEntryPlaceHolder, "Byron");
				app.Phone.Tap(AppResources.SaveProfileButtonText);
				app.Phone.WaitFor("-- " + AppResources.UserSavedTitle + " --\n" + AppResources.UserSavedMessage);
				app.Phone.Answer(AppResources.OK);

				// Passing backend: true means the check below covers the names surviving a restart
				// of the backend as well as the app.
				app.Restart(backend: true);
				app.Phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				app.Phone.WaitFor("{" + AppResources.FirstNameEntryPlaceHolder + ": Ada}\n{" + AppResources.LastNameEntryPlaceHolder + ": Byron}");
			}
		}
	}
}
