/*
 * Runs AuthenticationService end to end against the sandbox that CognitoSandbox provides. It
 * covers sign-up, confirmation, log-in, session restore and refresh, password reset and change,
 * e-mail change and log-out. Each test works on addresses from NewEmail and reads verification
 * codes through Code by purpose and address. Sessions are checked in the shared _store, and
 * ID-token claims by decoding the token's payload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Auth.Exceptions;
using Rallania.Cloud.Auth.Providers.RallaniaCloud;
using Xunit;

namespace ElnoRex.Tests.Cloud.Auth
{
	/// <summary>
	/// Tests in the "running app" collection run one after another, not in parallel.
	/// </summary>
	[Collection("running app")]
	public sealed class AuthenticationServiceTests : CognitoSandbox
	{
		/// <summary>
		/// Signs up, confirms with the code sent for the address and returns the service without
		/// logging in, so callers that need a session call LoginAsync next.
		/// </summary>
		async Task<AuthenticationService> ConfirmedUserAsync(string email)
		{
			var service = NewService();
			await service.SignUpAsync(email, Password);
			await service.ConfirmSignupAsync(Code("signup", email));
			return service;
		}

		/// <summary>
		/// Returns the session stored for the pool in _store, or null when the store has none.
		/// </summary>
		RallaniaCloudUserSession StoredSession()
		{
			string username;
			RallaniaCloudUserSession session;
			return _store.RetrieveUserSession(UserPoolId, out username, out session) ? session : null;
		}

		/// <summary>
		/// Decodes a JWT's middle segment: the base64url characters '-' and '_' become '+' and '/',
		/// and '=' pads the text to a multiple of four. A 10-character payload gets (4 - 10 % 4) %
		/// 4 = 2 pads, and for 12 the outer % 4 turns 4 into 0.
		/// </summary>
		static JObject Claims(string token)
		{
			var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
			return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload + new string('=', (4 - payload.Length % 4) % 4))));
		}

		[Fact]
		public async Task SignUpConfirmAndLogIn_GivesAConfirmedUserWithFederatedCredentials()
		{
			var email = NewEmail();
			var service = NewService();

			// Signing up with the upper-cased address must still give the lower-case address back,
			// and the code is looked up under the lower-case one.
			var signedUp = await service.SignUpAsync(email.ToUpperInvariant(), Password);
			Assert.Equal(UserStatus.Unconfirmed, signedUp.Status);
			await service.ConfirmSignupAsync(Code("signup", email));
			var user = await service.LoginAsync(email, Password);

			Assert.Equal(UserStatus.Confirmed, user.Status);
			Assert.Equal(email, user.Email);
			Assert.True(user.EmailVerified);
			Assert.Same(user, service.CurrentUser);
			// The credentials come from the federated session, and the "ASIA" prefix is the one
			// AWS uses for temporary access keys.
			var credentials = await (await service.GetUserSessionCredentialsAsync()).GetCredentialsAsync();
			Assert.StartsWith("ASIA", credentials.AccessKey);
		}

		[Fact]
		public async Task ResendConfirmationCode_SendsANewCodeThatConfirms()
		{
			var email = NewEmail();
			var service = NewService();
			await service.SignUpAsync(email, Password);
			var first = Code("signup", email);

			await service.ResendConfirmationCodeAsync();
			var second = Code("signup", email);
			// _errorText must mention two sign-up codes for the address, which proves the resend
			// sent one even when it equals the first.
			Assert.Equal(2, Regex.Matches(_errorText.ToString(), Regex.Escape("signup code for " + email)).Count);
			// The sandbox may give the same code twice, so the old code is expected to fail only
			// when it differs.
			if (first != second)
			{
				await Assert.ThrowsAsync<InvalidVerificationCodeException>(() => service.ConfirmSignupAsync(first));
			}
			await service.ConfirmSignupAsync(second);

			Assert.Equal(UserStatus.Confirmed, (await service.LoginAsync(email, Password)).Status);
		}

		[Fact]
		public async Task SignUpAndConfirm_RefuseUsedEmailWeakPasswordAndWrongCode()
		{
			var email = NewEmail();
			await ConfirmedUserAsync(email);
			var service = NewService();

			// The check ignores case, so the upper-cased copy counts as the existing user.
			await Assert.ThrowsAsync<UserExistsException>(() => service.SignUpAsync(email.ToUpperInvariant(), Password));
			// This seven-character password is expected to fail the pool's password policy.
			await Assert.ThrowsAsync<PasswordPolicyException>(() => service.SignUpAsync(NewEmail(), "short1A"));
			await Assert.ThrowsAsync<InvalidEmailAddressException>(() => service.SignUpAsync("not-an-address", Password));

			var other = NewEmail();
			await service.SignUpAsync(other, Password);
			// Picks a code that cannot be the real one: "000000", or "111111" when the real code
			// is "000000".
			var wrong = Code("signup", other) == "000000" ? "111111" : "000000";
			await Assert.ThrowsAsync<InvalidVerificationCodeException>(() => service.ConfirmSignupAsync(wrong));
			// CurrentUser already names the unconfirmed user after sign-up, and a fresh service
			// trying to log in as that user is refused.
			await Assert.ThrowsAsync<UnconfirmedUserException>(() => NewService().LoginAsync(service.CurrentUser.Username, Password));
		}

		[Fact]
		public async Task LogIn_TakesAnIdTokenWithBase64UrlCharacters()
		{
			var email = NewEmail();
			var service = NewService();
			// The first-name value makes the stored ID token's payload contain '_', a base64url
			// character that log-in must decode.
			await service.SignUpAsync(email, Password, null, new Dictionary<string, string> { { "firstName", "?????" } });
			await service.ConfirmSignupAsync(Code("signup", email));

			var user = await service.LoginAsync(email, Password);

			Assert.Contains("_", StoredSession().IdToken.Split('.')[1]);
			Assert.Equal(email, user.Email);
		}

		[Theory]
		[InlineData("Wrong1234")]
		[InlineData(null)]
		public async Task LogIn_WithAWrongPasswordOrUnknownUser_IsRefused(string password)
		{
			var email = NewEmail();
			var service = await ConfirmedUserAsync(email);

			await Assert.ThrowsAsync<InvalidUsernamePasswordException>(() => service.LoginAsync(email, password));
			await Assert.ThrowsAsync<InvalidUsernamePasswordException>(() => service.LoginAsync(NewEmail(), Password));
			// A refused log-in must leave no session in the store.
			Assert.Null(StoredSession());
		}

		[Fact]
		public async Task RestoreLogin_OnANewServiceWithTheSameStore_GivesTheSavedUser()
		{
			var email = NewEmail();
			await (await ConfirmedUserAsync(email)).LoginAsync(email, Password);
			var idToken = StoredSession().IdToken;

			// A new service on the same store takes the saved session without a password, and the
			// unchanged ID token shows that no refresh happened.
			var restored = await NewService().RestoreLoginAsync();

			Assert.Equal(UserStatus.Confirmed, restored.Status);
			Assert.Equal(idToken, StoredSession().IdToken);
		}

		[Fact]
		public async Task RestoreLogin_WithAnExpiredSession_RefreshesAndKeepsTheNewSession()
		{
			var email = NewEmail();
			var user = await (await ConfirmedUserAsync(email)).LoginAsync(email, Password);
			var saved = StoredSession();
			// Stores the same tokens again with an expiry one minute in the past, so restoring has
			// to refresh them.
			_store.StoreUserSession(UserPoolId, user.Username, new RallaniaCloudUserSession(saved.IdToken, saved.AccessToken, saved.RefreshToken, DateTime.UtcNow.AddMinutes(-1)));

			var service = NewService();
			await service.RestoreLoginAsync();

			var refreshed = StoredSession();
			Assert.NotEqual(saved.IdToken, refreshed.IdToken);
			// The refresh gives a new ID token but keeps the refresh token, and the stored session
			// is no longer due for refresh.
			Assert.Equal(saved.RefreshToken, refreshed.RefreshToken);
			Assert.False(refreshed.NeedsRefresh);
			Assert.Equal(email, (string)Claims(refreshed.IdToken)["email"]);
		}

		[Fact]
		public async Task RestoreLogin_WhenTheRefreshIsRefused_ForgetsTheSession()
		{
			var email = NewEmail();
			var user = await (await ConfirmedUserAsync(email)).LoginAsync(email, Password);
			var saved = StoredSession();
			// An expired session with a refresh token that the pool does not know, so the refresh
			// is refused.
			_store.StoreUserSession(UserPoolId, user.Username, new RallaniaCloudUserSession(saved.IdToken, saved.AccessToken, "revoked", DateTime.UtcNow.AddMinutes(-1)));

			var service = NewService();
			await Assert.ThrowsAsync<InvalidSessionException>(() => service.RestoreLoginAsync());

			// A refused refresh clears both CurrentUser and the stored session, not just the
			// in-memory user.
			Assert.Null(service.CurrentUser);
			Assert.Null(StoredSession());
		}

		[Fact]
		public async Task ForgotAndConfirmPasswordReset_TheNewPasswordWorksAndTheOldIsRefused()
		{
			var email = NewEmail();
			var service = await ConfirmedUserAsync(email);

			// The reset code is sent under the purpose "reset" and read back for the same address.
			await service.RequestPasswordResetAsync(email);
			await service.ConfirmPasswordResetAsync(email, "Changed456", Code("reset", email));

			Assert.Equal(UserStatus.Confirmed, (await service.LoginAsync(email, "Changed456")).Status);
			await Assert.ThrowsAsync<InvalidUsernamePasswordException>(() => service.LoginAsync(email, Password));
		}

		[Fact]
		public async Task ChangePassword_TheNewPasswordWorksAtTheNextLogIn()
		{
			var email = NewEmail();
			var service = await ConfirmedUserAsync(email);
			await service.LoginAsync(email, Password);

			await Assert.ThrowsAsync<Rallania.Cloud.Auth.Exceptions.InvalidPasswordException>(() => service.ChangePasswordAsync("Wrong1234", "Changed456"));
			await service.ChangePasswordAsync(Password, "Changed456");

			// Fresh services log in here, so the check goes to the pool and not to the session the
			// first service holds.
			await Assert.ThrowsAsync<InvalidUsernamePasswordException>(() => NewService().LoginAsync(email, Password));
			Assert.Equal(UserStatus.Confirmed, (await NewService().LoginAsync(email, "Changed456")).Status);
		}

		[Fact]
		public async Task UpdateAndVerifyEmail_MovesTheLogInToTheNewAddress()
		{
			var email = NewEmail();
			var newEmail = NewEmail();
			var service = await ConfirmedUserAsync(email);
			await service.LoginAsync(email, Password);

			await service.UpdateEmailAsync(newEmail);
			// The code is read for the new address, which is where the change sends it; after that
			// the old address no longer logs in.
			await service.VerifyEmailAsync(Code("email", newEmail));

			var user = await NewService().LoginAsync(newEmail, Password);
			Assert.Equal(newEmail, user.Email);
			Assert.True(user.EmailVerified);
			await Assert.ThrowsAsync<InvalidUsernamePasswordException>(() => NewService().LoginAsync(email, Password));
		}

		[Fact]
		public async Task Logout_ForgetsTheSession()
		{
			var email = NewEmail();
			var service = await ConfirmedUserAsync(email);
			await service.LoginAsync(email, Password);

			service.Logout();

			Assert.Null(service.CurrentUser);
			Assert.Null(StoredSession());
			// After log-out, a restore on a new service finds no stored user and throws
			// InvalidUserException, not InvalidSessionException.
			await Assert.ThrowsAsync<InvalidUserException>(() => NewService().RestoreLoginAsync());
		}

		[Theory]
		[InlineData("email")]
		[InlineData("EMAIL")]
		public async Task SignUp_LowerCasesTheEmailRenamesNamesAndDropsTheCallersEmail(string emailKey)
		{
			var email = NewEmail();
			var service = NewService();
			var attributes = new Dictionary<string, string>
			{
				{ "firstName", "Ada" },
				{ "lastName", "Lovelace" },
				{ emailKey, "other@example.com" },
				{ "locale", "en" },
			};

			await service.SignUpAsync(email.ToUpperInvariant(), Password, null, attributes);
			await service.ConfirmSignupAsync(Code("signup", email));
			await service.LoginAsync(email, Password);

			var claims = Claims(StoredSession().IdToken);
			Assert.Equal(email, (string)claims["email"]);
			// firstName and lastName reach the token as the standard given_name and family_name
			// claims, locale passes unchanged, and the caller's own keys do not appear.
			Assert.Equal("Ada", (string)claims["given_name"]);
			Assert.Equal("Lovelace", (string)claims["family_name"]);
			Assert.Equal("en", (string)claims["locale"]);
			Assert.Null(claims["firstName"]);
			Assert.Null(claims["EMAIL"]);
			Assert.StartsWith(email.Replace('@', ':') + ":", (string)claims["cognito:username"]);
		}
	}
}
