using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;

namespace ElnoRex.Tests.Jobs
{
	/// <summary>
	/// Steps the job tests share, each driven as a user drives the app.
	/// </summary>
	public static class Steps
	{
		public const string Password = "Passw0rd!Strong";

		public static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";

		/// <summary>
		/// The last code the sign-in stand-in printed for this e-mail ("signup", "reset" or "email"),
		/// waiting for it to show on standard error.
		/// </summary>
		public static string Code(RunningApp app, string email, string purpose = "signup")
		{
			var pattern = new Regex(@"\[cognito\] " + purpose + " code for " + Regex.Escape(email) + @": (\d+)");
			var until = DateTime.UtcNow.AddSeconds(10);
			while (true)
			{
				var match = pattern.Matches(app.ErrorOutput).LastOrDefault();
				if (match != null)
					return match.Groups[1].Value;
				if (DateTime.UtcNow > until)
					throw new TimeoutException("no " + purpose + " code for " + email + " on standard error");
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// From the Account page of an anonymous user: signs up and confirms. Ends logged in on the
		/// Event page (as after a log-in), the "saved" alert answered.
		/// </summary>
		public static void SignUp(RunningApp app, string email, string password = Password)
		{
			var phone = app.Phone;
			phone.WaitFor("[" + AppResources.SignUpButtonText + "]");
			phone.Tap(AppResources.SignUpButtonText);
			phone.WaitFor("== " + AppResources.SignUpPageTitle + " ==");
			phone.Type(AppResources.EmailEntryPlaceHolder, email);
			phone.Type(AppResources.PasswordEntryPlaceHolder, password);
			phone.Tap(AppResources.SignUpButtonText);
			phone.WaitFor(AppResources.VerificationCodeEntryPlaceHolder);
			phone.Type(AppResources.VerificationCodeEntryPlaceHolder, Code(app, email));
			phone.Tap(AppResources.ConfirmSignUpButtonText);
			phone.WaitFor("-- " + AppResources.UserSavedTitle + " --");
			phone.Answer(AppResources.OK);
			phone.WaitFor(screen => screen.StartsWith("== " + AppResources.EventPageTitle + " ==") && !screen.Contains("-- "), null, "the Event page");
		}

		/// <summary>
		/// Opens the drawer and taps one of its items (e.g. AppResources.AccountMenuItemLabel); ends
		/// when the page shows no "(busy)", as its overlay lets no touch through before.
		/// </summary>
		public static void Open(RunningApp app, string item)
		{
			app.Phone.Drawer();
			app.Phone.WaitFor("== " + AppResources.AppName + " ==");
			app.Phone.Tap(item);
			app.Phone.WaitFor(screen => !screen.Contains("(busy)"), null, "no (busy)");
		}

		/// <summary>
		/// From the Account page of an anonymous user: logs in. Ends on the Event page.
		/// </summary>
		public static void LogIn(RunningApp app, string email, string password = Password)
		{
			var phone = app.Phone;
			phone.WaitFor("[" + AppResources.LogInButtonText + "]");
			phone.Tap(AppResources.LogInButtonText);
			phone.WaitFor("== " + AppResources.LogInPageTitle + " ==");
			phone.Type(AppResources.UsernameEntryPlaceHolder, email);
			phone.Type(AppResources.PasswordEntryPlaceHolder, password);
			phone.Tap(AppResources.LogInButtonText);
			phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
		}

		/// <summary>
		/// From any page of a logged-in user: Account > Log out > Yes. Ends on the anonymous
		/// Account page, its Log in button showing.
		/// </summary>
		public static void LogOut(RunningApp app)
		{
			Open(app, AppResources.AccountMenuItemLabel);
			app.Phone.Tap(AppResources.LogOutButtonText);
			app.Phone.Answer(AppResources.Yes);
			app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]");
		}

		/// <summary>
		/// Logged in: Event > code > Join event > bonus-coins alert answered. Ends on the Event page
		/// showing the event (e.g. "RIVER3", "LANTERN" from stubs/ElnoRexApi/events.json).
		/// </summary>
		public static void Join(RunningApp app, string joinCode)
		{
			Open(app, AppResources.EventMenuItemLabel);
			app.Phone.Type(AppResources.EventJoinCodeEntryPlaceHolder, joinCode);
			app.Phone.Tap(AppResources.EventJoinButtonText);
			app.Phone.WaitFor("-- " + AppResources.ShowEventBonusCoinsInfoTitle + " --");
			app.Phone.Answer(AppResources.OK);
			app.Phone.WaitFor(screen => !screen.Contains("-- ") && !screen.Contains("(busy)") && screen.Contains("[" + AppResources.EventLeaveButtonText + "]"), null, "the joined event");
		}
	}
}
