/*
 * These tests check when the account forms enable their buttons. Each test types a table of input
 * combinations into one form and compares every result with the expected enabled state, so a later
 * case starts from whatever the previous case left in the other fields. The last test checks that
 * a pending password reset swaps the log-in button for a reset button until a different email is
 * typed.
 */
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	/// <summary>
	/// UserViewModel's command enabling, as the forms' buttons show it.
	/// </summary>
	[Collection(RunningApp.Collection)]
	public class AccountRuleTests
	{
		/// <summary>
		/// First asserts that the button is on screen at all, so a missing button fails the test
		/// instead of counting as enabled. It then treats the button as enabled unless the
		/// "(disabled)" marker follows its label.
		/// </summary>
		static bool Enabled(RunningApp app, string button)
		{
			var screen = app.Phone.Screen();
			Assert.Contains("[" + button + "]", screen);
			return !screen.Contains("[" + button + "] (disabled)");
		}

		[Fact]
		public void Log_in_needs_an_email_and_a_password()
		{
			using (var app = new RunningApp())
			{
				app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]");
				app.Phone.Tap(AppResources.LogInButtonText);
				app.Phone.WaitFor("== " + AppResources.LogInPageTitle + " ==");
				// Cases in order: everything empty, a whitespace-only email, no password, then
				// both filled. Only the last case enables log-in. The assertion message names the
				// failing email and password.
				foreach (var (email, password, enabled) in new[] { ("", "", false), ("  ", Steps.Password, false), ("a@example.com", "", false), ("a@example.com", Steps.Password, true) })
				{
					app.Phone.Type(AppResources.UsernameEntryPlaceHolder, email);
					app.Phone.Type(AppResources.PasswordEntryPlaceHolder, password);
					Assert.True(enabled == Enabled(app, AppResources.LogInButtonText), email + "/" + password);
				}
			}
		}

		[Fact]
		public void Change_password_needs_all_fields_and_the_same_new_password_twice()
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				app.Phone.Tap(AppResources.ChangePasswordButtonText);
				app.Phone.WaitFor("{" + AppResources.RepeatPasswordEntryPlaceHolder);
				// Cases: no old password, new passwords that differ only in the last character, a
				// whitespace-only new password typed twice, then a valid set. Only the last case
				// enables the button.
				foreach (var (old, password, repeat, enabled) in new[] { ("", "N3wPassw0rd!", "N3wPassw0rd!", false), (Steps.Password, "N3wPassw0rd!", "N3wPassw0rd?", false), (Steps.Password, " ", " ", false), (Steps.Password, "N3wPassw0rd!", "N3wPassw0rd!", true) })
				{
					app.Phone.Type(AppResources.OldPasswordEntryPlaceHolder, old);
					app.Phone.Type(AppResources.NewPasswordEntryPlaceHolder, password);
					app.Phone.Type(AppResources.RepeatPasswordEntryPlaceHolder, repeat);
					Assert.True(enabled == Enabled(app, AppResources.ChangePasswordButtonText), old + "/" + password + "/" + repeat);
				}
			}
		}

		[Fact]
		public void A_pending_reset_replaces_log_in_until_the_email_changes()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				Steps.LogOut(app);
				app.Phone.Tap(AppResources.LogInButtonText);
				app.Phone.Type(AppResources.UsernameEntryPlaceHolder, email);
				app.Phone.Tap(AppResources.ForgotPasswordButtonText);
				app.Phone.WaitFor("[" + AppResources.UserForgotPasswordRequestPasswordResetButtonText + "]");
				app.Phone.Tap(AppResources.UserForgotPasswordRequestPasswordResetButtonText);
				app.Phone.WaitFor("-- " + AppResources.UserForgotPasswordPageTitle + " --");
				app.Phone.Answer(AppResources.OK);
				// After the reset request, the log-in page shows the reset button, and the log-in
				// button is gone altogether instead of being disabled.
				var shown = app.Phone.WaitFor("[" + AppResources.ResetPasswordRequiredButtonText + "]");
				Assert.StartsWith("== " + AppResources.LogInPageTitle + " ==", shown);
				Assert.DoesNotContain("[" + AppResources.LogInButtonText + "]", shown);

				// Prefixing "x" makes the email differ from the one with the pending reset, so the
				// normal log-in button comes back and, with a password typed, is enabled.
				app.Phone.Type(AppResources.UsernameEntryPlaceHolder, "x" + email);
				app.Phone.Type(AppResources.PasswordEntryPlaceHolder, Steps.Password);
				Assert.True(Enabled(app, AppResources.LogInButtonText));
			}
		}
	}
}
