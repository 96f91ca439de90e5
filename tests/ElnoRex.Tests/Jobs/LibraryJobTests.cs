/*
 * These tests call library code directly. Security.Unify is checked with small string tables, and
 * the IDevice service registered in the running app is checked for its display scale, for the
 * email app it opens, and for whether it restarts the app on a given exception.
 */
using System;
using System.Threading.Tasks;
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Rallania.Cloud.Auth.Exceptions;
using Rallania.Forms.Helpers;
using Rallania.Forms.Services;
using Xamarin.Forms;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class LibraryJobTests
	{
		[Theory]
		[InlineData(new[] { 2, 0, 2, 1 }, "efabefcd")]
		[InlineData(new int[0], "")]
		[InlineData(new[] { 3, 1 }, "cd")]
		public void Unify_joins_entries_in_segment_order(int[] segment, string joined)
		{
			// Each segment value picks an entry by index, and the picked entries are joined in
			// segment order. For example {2, 0, 2, 1} gives "ef", "ab", "ef", "cd". Indexes can
			// repeat, the null entry is never picked, and an empty segment gives an empty string.
			Assert.Equal(joined, Security.Unify(new[] { "ab", "cd", "ef", null }, segment));
		}

		[Fact]
		public void Unify_refuses_an_index_outside_the_entries()
		{
			// Index 1 is past the single entry, so the lookup fails with the array's own
			// out-of-range exception.
			Assert.Throws<IndexOutOfRangeException>(() => Security.Unify(new[] { "ab" }, new[] { 0, 1 }));
		}

		[Fact]
		public async Task The_registered_device_opens_mail_and_restarts_only_for_a_refused_session()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				phone.WaitFor(AppResources.LogInButtonText);
				var device = DependencyService.Get<IDevice>();
				// The service's display scale must match the platform's reported scaling factor.
				Assert.Equal(Device.Info.ScalingFactor, device.Display.Scale);

				// Device calls run on the main thread, as the UI requires. Opening mail must start
				// exactly one activity, with the email category and the "Mail" title.
				await Device.InvokeOnMainThreadAsync(() => device.OpenEmailApp("Mail"));
				Assert.Contains("android.intent.category.APP_EMAIL", Assert.Single(phone.Started));
				Assert.Contains("\"Mail\"", phone.Started[0]);

				phone.Drawer();
				phone.Tap(AppResources.AboutMenuItemLabel);
				phone.WaitFor("== " + AppResources.AboutPageTitle + " ==");
				// A limit error does not restart the app, so the About page stays. A refused
				// session does restart it, back to the welcome page with its log-in button.
				await Device.InvokeOnMainThreadAsync(() => device.RestartAppIfNeededForException(new LimitExceededException()));
				Assert.StartsWith("== " + AppResources.AboutPageTitle + " ==", phone.Screen());
				await Device.InvokeOnMainThreadAsync(() => device.RestartAppIfNeededForException(new InvalidSessionException()));
				Assert.StartsWith("== " + AppResources.WelcomePageTitle + " ==", phone.WaitFor(AppResources.LogInButtonText));
			}
		}
	}
}
