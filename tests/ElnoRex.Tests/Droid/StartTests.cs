using ElnoRex.Common.Resx;
using Xunit;

namespace ElnoRex.Tests.Droid
{
	[Collection(RunningApp.Collection)]
	public class StartTests
	{
		[Fact]
		public void Start_shows_the_account_page_and_the_drawer()
		{
			using (var app = new RunningApp())
			{
				// Waits for the log-in button text; in the returned screen text, titles are framed
				// by == and buttons by brackets.
				var screen = app.Phone.WaitFor(AppResources.LogInButtonText);
				Assert.StartsWith("== " + AppResources.WelcomePageTitle + " ==", screen);
				Assert.Contains("[" + AppResources.SignUpButtonText + "]", screen);
				Assert.Contains("[" + AppResources.LogInButtonText + "]", screen);

				app.Phone.Drawer();
				screen = app.Phone.WaitFor("== " + AppResources.AppName + " ==");
				Assert.Contains("- " + AppResources.EventMenuItemLabel + "\n", screen);
				Assert.Contains("- " + AppResources.BalanceMenuItemLabel + "\n", screen);
				Assert.Contains("- " + AppResources.AccountMenuItemLabel + "\n", screen);
				Assert.Contains("- " + AppResources.AboutMenuItemLabel + "\n", screen);
				Assert.Contains(string.Format(AppResources.Copyright, AppResources.AppName, "1.0", System.DateTime.Now.Year, AppResources.CompanyName), screen);
			}
		}
	}
}
