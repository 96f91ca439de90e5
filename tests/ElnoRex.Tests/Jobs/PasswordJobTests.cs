/*
 * These tests cover passwords: the forgot-password reset with an emailed code, changing the
 * password while logged in, the errors for a wrong current password and a wrong code, and the rule
 * for enabling the reset button. RequestReset and OpenChangePassword bring the app to the right
 * form, and TypeNewPassword fills it, always with NewPassword twice. LogIn expects the log-in page
 * to be open already with the email filled in.
 */
using System.Threading.Tasks;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using ElnoRex.Tests.Droid;
using Xamarin.Forms;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class PasswordJobTests
	{
		/// <summary>
		/// Chosen to differ from Steps.Password, so that logging in tells the old and new passwords
		/// apart.
		/// </summary>
		const string NewPassword = "Changed0!Strong";

		[Fact]
		public void Forgot_password_resets_with_the_code_and_only_the_new_password_logs_in()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				Steps.LogOut(app);
				RequestReset(app, email);
				// The code is read from the app's output as a reset code for this email and typed
				// into the reset form.
				TypeNewPassword(app, AppResources.VerificationCodeEntryPlaceHolder, Steps.Code(app, email, "reset"));
				app.Phone.Tap(AppResources.PasswordResetButtonText);
				app.Phone.WaitFor("== " + AppResources.LogInPageTitle + " ==");
				// The email is still on the log-in form after the reset, so only the password is
				// typed. The old one must now be refused.
				LogIn(app, Steps.Password);
				app.Phone.WaitFor(Error("cloud:auth:InvalidUsernamePassword"));
				app.Phone.Answer(AppResources.OK);
				LogIn(app, NewPassword);
				app.Phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
			}
		}

		[Fact]
		public void The_reset_form_takes_the_email_typed_last()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				Steps.LogOut(app);
				RequestReset(app, email);
				// Clears the email before the code and passwords are typed, then types it again
				// just before submitting, so the reset uses the value the field holds at that
				// moment.
				app.Phone.Type(AppResources.UsernameEntryPlaceHolder, "");
				TypeNewPassword(app, AppResources.VerificationCodeEntryPlaceHolder, Steps.Code(app, email, "reset"));
				app.Phone.Type(AppResources.UsernameEntryPlaceHolder, email);
				app.Phone.Tap(AppResources.PasswordResetButtonText);
				app.Phone.WaitFor("== " + AppResources.LogInPageTitle + " ==");
			}
		}

		[Fact]
		public void Change_password_makes_the_new_password_the_one_that_logs_in()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				OpenChangePassword(app);
				TypeNewPassword(app, AppResources.OldPasswordEntryPlaceHolder, Steps.Password);
				app.Phone.Tap(AppResources.ChangePasswordButtonText);
				app.Phone.WaitFor("[" + AppResources.LogOutButtonText + "]");
				Steps.LogOut(app);
				Steps.LogIn(app, email, NewPassword);
			}
		}

		[Fact]
		public void A_wrong_current_password_or_reset_code_is_reported_and_the_form_stays()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				OpenChangePassword(app);
				// A syntactically valid but wrong current password, so the check is done by the
				// backend and not by the form's enabling rule.
				TypeNewPassword(app, AppResources.OldPasswordEntryPlaceHolder, "Wrong0!Password");
				app.Phone.Tap(AppResources.ChangePasswordButtonText);
				app.Phone.WaitFor(Error("cloud:auth:InvalidPassword"));
				app.Phone.Answer(AppResources.OK);
				Assert.StartsWith("== " + AppResources.ChangePasswordPageTitle + " ==", app.Phone.Screen());

				app.Phone.Back();
				Steps.LogOut(app);
				RequestReset(app, email);
				// Always differs from the real reset code: "111111" if the real code is "000000",
				// otherwise "000000".
				var wrong = Steps.Code(app, email, "reset") == "000000" ? "111111" : "000000";
				TypeNewPassword(app, AppResources.VerificationCodeEntryPlaceHolder, wrong);
				app.Phone.Tap(AppResources.PasswordResetButtonText);
				app.Phone.WaitFor(Error("cloud:auth:InvalidVerificationCode"));
				app.Phone.Answer(AppResources.OK);
				// After the error, the reset form is still shown, so the user can try again.
				Assert.StartsWith("== " + AppResources.RequestPasswordResetPageTitle + " ==", app.Phone.Screen());
			}
		}

		[Theory]
		[InlineData("123456", NewPassword, NewPassword, true)]
		[InlineData(" ", NewPassword, NewPassword, false)]
		[InlineData("123456", NewPassword, "Other0!Strong", false)]
		public async Task Reset_needs_a_code_and_the_same_new_password_twice(string code, string password, string repeat, bool enabled)
		{
			using (var app = new RunningApp())
			{
				app.Phone.WaitFor(AppResources.LogInButtonText);
				// The view model is built and queried on the main thread. A whitespace-only code
				// or two different new passwords make CanExecute return false.
				Assert.Equal(enabled, await Device.InvokeOnMainThreadAsync(() =>
					new UserViewModel { Username = "a@example.com", VerificationCode = code, Password = password, RepeatPassword = repeat }.ConfirmResetPasswordCommand.CanExecute(null)));
			}
		}

		/// <summary>
		/// Uses GetString without a culture, so the lookup falls back to the current UI culture.
		/// </summary>
		static string Error(string key) => "-- " + AppResources.AlertErrorTitle + " --\n" + AppResources.ResourceManager.GetString(key);

		/// <summary>
		/// From the anonymous Account page: Log in > Forgot password > e-mail > code sent > the
		/// reset form.
		/// </summary>
		static void RequestReset(RunningApp app, string email)
		{
			// Each wait makes sure the next button exists before it is tapped. The final wait on
			// the code entry means the reset form is open.
			var phone = app.Phone;
			phone.Tap(AppResources.LogInButtonText);
			phone.WaitFor("[" + AppResources.ForgotPasswordButtonText + "]");
			phone.Tap(AppResources.ForgotPasswordButtonText);
			phone.WaitFor("== " + AppResources.UserForgotPasswordPageTitle + " ==");
			phone.Type(AppResources.UsernameEntryPlaceHolder, email);
			phone.Tap(AppResources.UserForgotPasswordRequestPasswordResetButtonText);
			phone.WaitFor(AppResources.ForgotPasswordCompleteMessageContent);
			phone.Answer(AppResources.OK);
			// The reset-required button replaces log-in only after a reset has been requested.
			phone.WaitFor("[" + AppResources.ResetPasswordRequiredButtonText + "]");
			phone.Tap(AppResources.ResetPasswordRequiredButtonText);
			phone.WaitFor(AppResources.VerificationCodeEntryPlaceHolder);
		}

		static void OpenChangePassword(RunningApp app)
		{
			Steps.Open(app, AppResources.AccountMenuItemLabel);
			app.Phone.WaitFor("[" + AppResources.ChangePasswordButtonText + "]");
			app.Phone.Tap(AppResources.ChangePasswordButtonText);
			app.Phone.WaitFor(AppResources.OldPasswordEntryPlaceHolder);
		}

		/// <summary>
		/// The first entry (current password or code), then the new password twice.
		/// </summary>
		static void TypeNewPassword(RunningApp app, string first, string text)
		{
			app.Phone.Type(first, text);
			app.Phone.Type(AppResources.NewPasswordEntryPlaceHolder, NewPassword);
			app.Phone.Type(AppResources.RepeatPasswordEntryPlaceHolder, NewPassword);
		}

		static void LogIn(RunningApp app, string password)
		{
			app.Phone.Type(AppResources.PasswordEntryPlaceHolder, password);
			app.Phone.Tap(AppResources.LogInButtonText);
		}
	}
}
