using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Core;
using Xunit;

namespace ElnoRex.Tests.Cloud
{
	/// <summary>
	/// AuthenticationService on SharedPreferencesCredentialStore and the Cognito stand-ins, each
	/// test on fresh ANDROID_DATA_DIR and COGNITO_DATA_DIR folders; the codes the sign-in stand-in
	/// "sends" are read from standard error. The settings and standard error are process-wide, so
	/// the classes built on it share the app tests' collection ("running app").
	/// </summary>
	public abstract class CognitoSandbox : IDisposable
	{
		protected const string Password = "Secret123";
		protected const string UserPoolId = "YOUR_USER_POOL_ID";

		readonly string _data = Path.Combine(Path.GetTempPath(), "auth-tests-" + Guid.NewGuid().ToString("N"));
		readonly TextWriter _error = Console.Error;
		protected readonly StringBuilder _errorText = new StringBuilder();
		protected readonly ICredentialStore _store;

		protected CognitoSandbox()
		{
			Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(_data, "android"));
			Environment.SetEnvironmentVariable("COGNITO_DATA_DIR", Path.Combine(_data, "cognito"));
			Console.SetError(TextWriter.Synchronized(new StringWriter(_errorText)));
			_store = new SharedPreferencesCredentialStore(Application.Context, "authCache");
		}

		public void Dispose()
		{
			Console.SetError(_error);
			if (Directory.Exists(_data))
			{
				Directory.Delete(_data, true);
			}
		}

		protected AuthenticationService NewService()
		{
			return new AuthenticationService(Configuration(), _store);
		}

		// The app's values (ElnoRexEnvironment), which the stand-in's cognito-settings.json repeats.
		protected static CloudConfiguration Configuration()
		{
			return new CloudConfiguration
			{
				Region = CloudRegion.USEast1,
				IdentityPoolId = "YOUR_IDENTITY_POOL_ID",
				UserPoolId = UserPoolId,
				UserPoolClientId = "YOUR_USER_POOL_CLIENT_ID",
				UserPoolClientSecret = "YOUR_USER_POOL_CLIENT_SECRET",
				DeviceOS = "android",
			};
		}

		protected static string NewEmail()
		{
			return "user" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
		}

		// The last code of this purpose "sent" to the address.
		protected string Code(string purpose, string email)
		{
			var matches = Regex.Matches(_errorText.ToString(), Regex.Escape(purpose + " code for " + email) + @": (\d{6})", RegexOptions.IgnoreCase);
			Assert.NotEmpty(matches);
			return matches[matches.Count - 1].Groups[1].Value;
		}
	}
}
