/*
 * This test drives the About page of a running app from the welcome screen and taps its four link
 * buttons. It then compares the addresses the phone records as opened, in tap order.
 */
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class AboutJobTests
	{
		[Fact]
		public void About_opens_the_website_facebook_terms_and_app_studio_links()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				phone.WaitFor(AppResources.LogInButtonText);
				phone.Drawer();
				phone.Tap(AppResources.AboutMenuItemLabel);
				phone.WaitFor("[" + AppResources.AboutRallaniaMobile + "]");
				phone.Tap(AppResources.AboutWebsite);
				phone.Tap(AppResources.AboutFacebook);
				phone.Tap(AppResources.AboutTermsOfUseButtonText);
				phone.Tap(AppResources.AboutRallaniaMobile);
				// Opened records every address the page asked the phone to open, in order, so a
				// tap that opens nothing or the wrong address fails this comparison.
				Assert.Equal(new[] { AppResources.AboutWebsiteURL, "http://www.facebook.com/elnorex", AppResources.AboutTermsURL, "https://www.app-studio.example/" }, phone.Opened);
			}
		}
	}
}
