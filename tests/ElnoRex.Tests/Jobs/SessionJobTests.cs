/*
 * End-to-end tests of how a saved login behaves across app starts. They edit the files in the two
 * data folders named by environment variables: Expire rewrites the stored session expiry in the
 * Android data folder, and Revoke empties the refresh tokens in the sign-in data. Each test signs
 * up and releases the phone before the files are edited. It then restarts and reads the screen or
 * the stored expiry.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class SessionJobTests
	{
		/// <summary>
		/// Group 1 captures everything up to and including the closing quote and angle bracket
		/// after an expiresAt key. Group 2 captures the element text up to the next '&lt;', which
		/// is the stored expiry.
		/// </summary>
		static readonly Regex expiresAt = new Regex(@"(:expiresAt"">)([^<]*)");

		static string Data(string setting, string file) => Path.Combine(Environment.GetEnvironmentVariable(setting), file);

		/// <summary>
		/// Re-reads the file on every access, so it sees what the app wrote after a restart. Group
		/// 2 is empty if the pattern is not found.
		/// </summary>
		static string Expiry => expiresAt.Match(File.ReadAllText(Data("ANDROID_DATA_DIR", "authCache.xml"))).Groups[2].Value;

		/// <summary>
		/// Sets the saved session's expiry, as a device clock that moved on would see it.
		/// </summary>
		static void Expire(DateTime at)
		{
			var path = Data("ANDROID_DATA_DIR", "authCache.xml");
			// Keeps group 1 and replaces only the value, written in round-trip "o" format so that
			// DateTime.Parse in Expiry can read it back.
			File.WriteAllText(path, expiresAt.Replace(File.ReadAllText(path), "${1}" + at.ToString("o")));
		}

		/// <summary>
		/// Revokes the user's refresh tokens in the sign-in stand-in's directory.
		/// </summary>
		static void Revoke()
		{
			var users = Data("COGNITO_DATA_DIR", "users.json");
			// Every RefreshTokens object in users.json becomes empty, so no stored refresh token
			// is left for the user.
			File.WriteAllText(users, Regex.Replace(File.ReadAllText(users), @"""RefreshTokens"": \{[^}]*\}", @"""RefreshTokens"": {}"));
		}

		[Fact]
		public void A_second_start_restores_the_login()
		{
			using (var app = new RunningApp())
			{
				var email = Steps.NewEmail();
				Steps.SignUp(app, email);
				app.Restart();
				app.Phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				app.Phone.WaitFor("{" + AppResources.UsernameEntryPlaceHolder + ": " + email + "}");
			}
		}

		[Fact]
		public void A_session_past_expiry_is_refreshed_at_the_start()
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				// The phone is released before Expire and Revoke edit the data files, and Restart
				// then starts from the edited files.
				app.Phone.Dispose();
				Expire(DateTime.UtcNow.AddHours(-1));
				app.Restart();
				app.Phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
				// Passes only if the start replaced the expiry set an hour in the past with one in
				// the future. The stored text is the failure message.
				Assert.True(DateTime.Parse(Expiry).ToUniversalTime() > DateTime.UtcNow, Expiry);
			}
		}

		[Fact]
		public void A_refused_session_leaves_the_user_anonymous()
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				app.Phone.Dispose();
				Expire(DateTime.UtcNow.AddHours(-1));
				Revoke();
				app.Restart();
				var screen = app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]");
				Assert.StartsWith("== " + AppResources.WelcomePageTitle + " ==", screen);
			}
		}

		[Fact]
		public void A_session_refused_while_running_is_reported_and_logged_out()
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				app.Phone.Dispose();
				// due is six seconds from now, and the expiry is set five minutes after due. The
				// session therefore starts unexpired, and the test waits until due has passed.
				var due = DateTime.UtcNow.AddSeconds(6);
				Expire(due.AddMinutes(5));
				Revoke();
				app.Restart();
				app.Phone.WaitFor("== " + AppResources.EventPageTitle + " ==");
				// The predicate ignores the screen and only waits on the clock until due has
				// passed.
				app.Phone.WaitFor(screen => DateTime.UtcNow > due, null, "the session's refresh time");
				Steps.Open(app, AppResources.AccountMenuItemLabel);
				// The error message is looked up by its resource key in the current resource
				// culture.
				app.Phone.WaitFor("-- " + AppResources.AlertErrorTitle + " --\n" + AppResources.ResourceManager.GetString("cloud:auth:InvalidSession", AppResources.Culture));
				app.Phone.Answer(AppResources.OK);
				Assert.StartsWith("== " + AppResources.WelcomePageTitle + " ==", app.Phone.WaitFor("[" + AppResources.LogInButtonText + "]"));
			}
		}
	}
}
