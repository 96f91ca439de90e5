/*
 * These tests run the account journeys end to end against the running app: sign-up with a resent
 * confirmation code, rejected sign-ups, log-in, profile saving, a Turkish-culture log-in, a wrong
 * password and log-out. Each test starts its own RunningApp and reads the phone's screen text.
 * That text marks buttons as "[label]", entries as "{placeholder: text}", page titles as "== title
 * ==" and alerts as "-- title --" with the message on the next line. The shared Steps helpers sign
 * up, log in, log out and read confirmation codes from the app's error output, so most tests first
 * create a fresh account with Steps.NewEmail.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class AccountJobTests
	{
		static string Field(string placeholder, string text) => "{" + placeholder + ": " + text + "}";

		/// <summary>
		/// Looks the message up by its resource key in AppResources.Culture, so the expected alert
		/// matches whatever language the app is showing.
		/// </summary>
		static string Alert(string key) => "-- " + AppResources.AlertErrorTitle + " --\n" + AppResources.ResourceManager.GetString(key, AppResources.Culture);

		/// <summary>
		/// Opens the sign-up form, fills in the email and the shared test password, and submits it.
		/// The same button label is tapped twice: once to open the form and once to send it.
		/// </summary>
		static void StartSignUp(RunningApp app, string email)
		{
			app.Phone.WaitFor("[" + AppResources.SignUpButtonText + "]");
			app.Phone.Tap(AppResources.SignUpButtonText);
			app.Phone.Type(AppResources.EmailEntryPlaceHolder, email);
			app.Phone.Type(AppResources.PasswordEntryPlaceHolder, Steps.Password);
			app.Phone.Tap(AppResources.SignUpButtonText);
		}

		[Fact]
		public void Sign_up_with_a_resent_code_logs_in_and_saves_the_profile()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				StartSignUp(app, email);
				// This first read only waits for the original code to appear. Its value is dropped
				// because a new code is requested next.
				Steps.Code(app, email);
				app.Phone.WaitFor("[" + AppResources.ResendConfirmationCodeButtonText + "]");
				app.Phone.Tap(AppResources.ResendConfirmationCodeButtonText);
				// Two "signup code for" lines must be in the output before the code is read again,
				// so the code typed below comes after the resend.
				app.Phone.WaitFor(screen => Regex.Matches(app.ErrorOutput, "signup code for " + email).Count == 2, null, "a second code");
				app.Phone.Type(AppResources.VerificationCodeEntryPlaceHolder, Steps.Code(app, email));
				app.Phone.Tap(AppResources.ConfirmSignUpButtonText);
				app.Phone.WaitFor("-- " + AppResources.UserSavedTitle + " --\n" + AppResources.UserSavedMessage);
				app.Phone.Answer(AppResources.OK);
				app.Phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				var shown = app.Phone.WaitFor(Field(AppResources.UsernameEntryPlaceHolder, email));
				Assert.StartsWith("== " + AppResources.AccountPageTitle + " ==", shown);
			}
		}

		[Fact]
		public void Sign_up_reports_a_used_email_and_a_bad_code()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				Steps.LogOut(app);
				StartSignUp(app, email);
				app.Phone.WaitFor(Alert("cloud:auth:UserExists"));
				app.Phone.Answer(AppResources.OK);
				var other = Steps.NewEmail();
				app.Phone.Type(AppResources.EmailEntryPlaceHolder, other);
				app.Phone.Tap(AppResources.SignUpButtonText);
				var code = Steps.Code(app, other);
				// Picks a six-digit code that is always different from the real one: "111111" if
				// the real code is "000000", otherwise "000000".
				app.Phone.Type(AppResources.VerificationCodeEntryPlaceHolder, code == "000000" ? "111111" : "000000");
				app.Phone.Tap(AppResources.ConfirmSignUpButtonText);
				app.Phone.WaitFor(Alert("cloud:auth:InvalidVerificationCode"));
			}
		}

		[Fact]
		public void Log_in_opens_the_event_page_and_the_account_shows_the_user()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				app.Phone.Type(AppResources.FirstNameEntryPlaceHolder, "Ada");
				app.Phone.Type(AppResources.LastNameEntryPlaceHolder, "Lovelace");
				app.Phone.Tap(AppResources.SaveProfileButtonText);
				app.Phone.WaitFor("-- " + AppResources.UserSavedTitle + " --");
				app.Phone.Answer(AppResources.OK);
				Steps.LogOut(app);
				Steps.LogIn(app, email);
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				var shown = app.Phone.WaitFor(Field(AppResources.FirstNameEntryPlaceHolder, "Ada"));
				Assert.StartsWith("== " + AppResources.AccountPageTitle + " ==", shown);
				Assert.Contains(Field(AppResources.UsernameEntryPlaceHolder, email), shown);
				Assert.Contains(Field(AppResources.LastNameEntryPlaceHolder, "Lovelace"), shown);
			}
		}

		[Fact]
		public void Log_in_on_a_Turkish_phone_takes_an_upper_case_I_in_the_email()
		{
			var culture = CultureInfo.DefaultThreadCurrentCulture;
			// In tr-TR, the culture-aware lower case of "I" is the dotless "ı", not "i". Log-in
			// must still match the account created with a lower-case "i".
			// DefaultThreadCurrentCulture applies to the whole process, so it is set before the
			// app starts.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("tr-TR");
			try
			{
				using (var app = new RunningApp())
				{
					var email = "i" + Steps.NewEmail();
					Steps.SignUp(app, email);
					Steps.LogOut(app);
					Steps.LogIn(app, "I" + email.Substring(1));
				}
			}
			finally
			{
				// The old culture is restored even if the test fails, because the setting would
				// otherwise carry over to later tests in the same collection.
				CultureInfo.DefaultThreadCurrentCulture = culture;
			}
		}

		[Fact]
		public void A_wrong_password_shows_the_translated_error()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				Steps.LogOut(app);
				app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]");
				app.Phone.Tap(AppResources.LogInButtonText);
				app.Phone.Type(AppResources.UsernameEntryPlaceHolder, email);
				app.Phone.Type(AppResources.PasswordEntryPlaceHolder, Steps.Password + "x");
				app.Phone.Tap(AppResources.LogInButtonText);
				// The alert appears over the log-in page, so a rejected password leaves the user
				// on the log-in form.
				Assert.StartsWith("== " + AppResources.LogInPageTitle + " ==", app.Phone.WaitFor(Alert("cloud:auth:InvalidUsernamePassword")));
			}
		}

		[Fact]
		public void Log_out_leaves_an_anonymous_account_page()
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				Steps.LogOut(app);
				var shown = app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]");
				Assert.StartsWith("== " + AppResources.WelcomePageTitle + " ==", shown);
				// After log-out, the protected drawer pages must also turn the user back to log
				// in.
				DrawerJobTests.AssertAskedToLogIn(app);
			}
		}
	}
}
