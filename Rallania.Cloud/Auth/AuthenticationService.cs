using Amazon;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;
using Rallania.Cloud.Auth.Exceptions;
using Rallania.Cloud.Auth.Providers.RallaniaCloud;
using Rallania.Cloud.Auth.Signing;
using Rallania.Cloud.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// Signs outgoing backend requests and supplies the federated credentials. _credentials is
	/// rebuilt and cleared whenever the logged-in user or session changes, so one user's login
	/// token never stays attached to the credentials of the next.
	/// </summary>
	public class AuthenticationService : ICloudSigner, ICloudCredentialsProvider
	{
		ICredentialStore _credentialStorage;
		RegionEndpoint _region;
		string _identityPoolId;
		string _userPoolId;
		CloudCredentials _credentials;
		CloudClientConfig _signerConfig;
		RallaniaCloudUserPool _userPool;
		string _deviceHeader;
		const string RallaniaCloudDeviceHeader = "Rallania-Cloud-Device";
		const string RallaniaCloudTokenHeader = "Rallania-Cloud-Token";

		public AuthenticationService(CloudConfiguration configuration) : this(configuration, null)
		{

		}

		public AuthenticationService(CloudConfiguration configuration, ICredentialStore credentialStorage)
		{
			_region = configuration.Region.ToAWSRegion();
			_identityPoolId = configuration.IdentityPoolId;
            _userPoolId = configuration.UserPoolId;
			_credentialStorage = credentialStorage; 

			var os = configuration.DeviceOS;
			if (os == null)
			{
				throw new ArgumentNullException("configuration.DeviceOS must not be null");
			}
			
			string deviceId;
			//try to restore device Id
			if (credentialStorage == null || !credentialStorage.RetrieveCurrentDeviceId(out deviceId))
			{
				//create a new device Id and store it
				deviceId = Guid.NewGuid().ToString();
				// Stored only when none was found, so the first run fixes the device id for later
				// runs. Without a store nothing is kept, and each instance has an id of its own.
				credentialStorage?.StoreCurrentDeviceId(deviceId);
			}
			// With a store the id is persisted, so the header stays the same across runs. Example:
			// "os=iOS; id=" followed by a GUID.
			_deviceHeader = $"os={os}; id={deviceId}";

            _credentials = new CloudCredentials(_identityPoolId, _region)
            {
                CredentialStore = _credentialStorage,
            };

			// Every place that builds a CloudCredentials clears it right away. Keep that pattern
			// when adding new ones.
			_credentials.Clear();

			_signerConfig = new CloudClientConfig(_region);
			_userPool = new RallaniaCloudUserPool(configuration, credentialStorage);
		}

		public ICloudUser CurrentUser { get; private set; }

		/// <summary>
		/// Creates a new User and registers it in the pool.
		/// </summary>
		/// <returns>The signed-up user, which also becomes the current user.</returns>
		/// <param name="email">User email.</param>
		/// <param name="password">User password.</param>
		/// <param name="username">Optional. The unique username; generated from the e-mail when not given.</param>
		/// <param name="attributes">Optional. A dictionary containing user attributes.</param>
		public async Task<ICloudUser> SignUpAsync(string email, string password, string username = null, IDictionary<string, string> attributes = null)
		{
			//We'll convert to lowercase and set email as the preferred_username,
			//since username case-insensitiveness is not optional, we're limiting
			//the username to be unique only against the downcased version.
			var cleanEmail = email.ToLowerInvariant();

			var signupAttributes = new Dictionary<string, string>() { { "email", cleanEmail } };
			// A null attributes dictionary is treated as empty.
			foreach (var attribute in attributes ?? Enumerable.Empty<KeyValuePair<string, string>>())
			{
				// Drops any caller-supplied email in any casing, so the lowercased address above
				// is the one sent.
				if (attribute.Key.Equals("email", StringComparison.OrdinalIgnoreCase)) //We're handling this a couple of lines above
				{
					continue;
				}

				//We're renaming firstName and lastName to given_name and family_name respectively
				//because firstName and lastName are not standard attributes in Cognito User Pool.
				if (attribute.Key.Equals("firstName", StringComparison.Ordinal))
				{
					// Dictionary.Add throws on a duplicate key, for example when both "firstName"
					// and "given_name" are passed.
					signupAttributes.Add("given_name", attribute.Value);
				}
				else if (attribute.Key.Equals("lastName", StringComparison.Ordinal))
				{
					signupAttributes.Add("family_name", attribute.Value);
				}
				else
				{
					signupAttributes.Add(attribute.Key, attribute.Value);
				}
			}

			//We're required to UNIQUELY identify every user via Username, so email won't work. 
			//We'll use email for logging in, but we need a uniquely distinct string to keep cognito happy.
			//Notice that the distinct string needs not to identify the user, just be different from everyone else.
			if (username == null)
			{
				//This is the number of milliseconds since the Unix epoch.
				username = string.Format(CultureInfo.InvariantCulture, "{0}:{1:#}", cleanEmail.Replace('@',':'), DateTime.UtcNow.Subtract(DateTime.MinValue.AddYears(1969)).TotalMilliseconds);
			}

			CurrentUser = await _userPool.SignUpAsync(username, password, signupAttributes, null);
			// A fresh instance with no login, so the previous user's login is not kept. Federated
			// credentials carry a user login only after LoginAsync or RestoreLoginAsync.
			_credentials = new CloudCredentials(_identityPoolId, _region)
			{
				CredentialStore = _credentialStorage,
			};
			_credentials.Clear();
			return CurrentUser;
		}

		/// <summary>
		/// Confirms a User, given a code sent to his/her cellphone or e-mail.
		/// </summary>
		/// <returns>A task to signal completion</returns>
		/// <param name="confirmationCode">The code the user received via cell phone or e-mail.</param>
		public Task ConfirmSignupAsync(string confirmationCode)
		{
			return _userPool.ConfirmSignUpAsync(confirmationCode);
		}

		/// <summary>
		/// Resend a confirmation code to the user. Notice that this request does not require he user to be logged in.
		/// </summary>
		/// <returns>A task to signal completion</returns>
		public async Task ResendConfirmationCodeAsync()
		{
			await _userPool.ResendConfirmationCodeAsync();
		}

		/// <summary>
		/// Logs in a user in the Cognito UserPool and registers the login for the Federation AWS level credentials.
		/// </summary>
		/// <returns>The logged in <see cref="ICloudUser"/></returns>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		public async Task<ICloudUser> LoginAsync(string username, string password)
		{
			var user = await _userPool.LoginAsync(username, password);
			// A fresh instance, so logins from a previous user are not kept.
			_credentials = new CloudCredentials(_identityPoolId, _region)
			{
				CredentialStore = _credentialStorage,
			};
			_credentials.Clear();
			// The login key is the provider name. With region "us-east-1" and pool "P" it reads
			// "cognito-idp.us-east-1.amazonaws.com/P".
			_credentials.AddLogin(UserPoolProviderName, user.Session.IdToken);

			CurrentUser = user;
			return this.CurrentUser;
		}

		/// <summary>
		/// If the user has already authenticated and a session is saved in the local device, restore the login.
		/// This function takes care of refreshing the session if needed.
		/// </summary>
		public async Task<ICloudUser> RestoreLoginAsync()
		{
			var user = await _userPool.RestoreLoginAsync();
			// Unconfirmed users still become CurrentUser, but _credentials is left as it was and
			// no federated credentials are fetched.
			if (user.Status == UserStatus.Confirmed)
			{
				_credentials = new CloudCredentials(_identityPoolId, _region)
				{
					CredentialStore = _credentialStorage,
				};
				_credentials.Clear();
				_credentials.AddLogin(UserPoolProviderName, user.Session.IdToken);
				// Fetches credentials now, so a stale restored session fails here rather than on
				// the first signed request.
				await this.GetFederatedCredentialsAsync();
			}

			CurrentUser = user;
			return this.CurrentUser;
		}

		/// <summary>
		/// Sends an e-mail to the user containing a confirmation code that can be used later in the 
		/// ConfirmPasswordReset function.
		/// </summary>
		public async Task RequestPasswordResetAsync(string username)
		{
			await _userPool.ForgotPasswordAsync(username);
		}

		/// <summary>
		/// IMPORTANT: Sets a user password to the one specified by the user,
		/// using a confirmation code he/she received via e-mail from a previous call to ForgotPassword.
		/// </summary>
		/// <returns>A task to signal completion</returns>
		/// <param name="username">Username.</param>
		/// <param name="newPassword">New password.</param>
		/// <param name="confirmationCode">The confirmation code in the e-mail sent from ForgotPassword.</param>
		public async Task ConfirmPasswordResetAsync(string username, string newPassword, string confirmationCode)
		{
			await _userPool.ConfirmPasswordAsync(username, newPassword, confirmationCode);
		}

		/// <summary>
		/// Changes the user's password, based on an authenticated session.
		/// <para>In general, this requires the user to know the current password.</para>
		/// </summary>
		/// <returns>The task.</returns>
		/// <param name="previousPassword">Previous password (required, unless authentication was made via e-mail).</param>
		/// <param name="proposedPassword">Proposed password.</param>
		public async Task ChangePasswordAsync(string previousPassword, string proposedPassword)
		{
			await _userPool.ChangePasswordAsync(previousPassword, proposedPassword);
		}

		/// <summary>
		/// Logout this instance.
		/// </summary>
		public void Logout()
		{
			// Reset before the pool logout. Later federated signing then uses credentials with no
			// user login added.
			_credentials = new CloudCredentials(_identityPoolId, _region)
			{
				CredentialStore = _credentialStorage,
			};
			_credentials.Clear();

			_userPool.Logout();
			CurrentUser = null;
		}

		/// <summary>
		/// Updates the user e-mail. Upon successful completion, an e-mail will be sent to the specified
		/// e-mail address containing a verification code, which can be used later in a 
		/// call to <see cref="VerifyEmailAsync(string)"/>
		/// </summary>
		/// <param name="newEmail">New e-mail.</param>
		public async Task UpdateEmailAsync(string newEmail)
		{
			await _userPool.UpdateEmailAsync(newEmail);
		}

		/// <summary>
		/// Verifies the new e-mail. Call this function after sending an updated
		/// e-mail with <see cref="UpdateEmailAsync(string)"/>.
		/// </summary>
		/// <returns>The task.</returns>
		/// <param name="verificationCode">Verification code sent to the user after requesting
		/// updated e-mail with <see cref="UpdateEmailAsync(string)"/>.</param>
		public async Task VerifyEmailAsync(string verificationCode)
		{
			await _userPool.VerifyEmailAsync(verificationCode);
		}

        public async Task<CloudCredentials> GetUserSessionCredentialsAsync()
        {
            // Await first: a refresh can swap _credentials for a new instance, and the caller must
            // get that one.
            await GetRallaniaCloudUserSessionAsync(); // Attempts to refresh the session ID if needed.
            return _credentials;
        }

        internal async Task<Tuple<ImmutableCredentials, RallaniaCloudUserSession>> GetFederatedCredentialsAsync()
		{
			var user = _userPool.CurrentUser;
			RallaniaCloudUserSession session = null;
			// Only a confirmed user contributes a session. Otherwise session stays null and the
			// federated request goes out without the token header.
			if (user != null && user.Status == UserStatus.Confirmed)
			{
				session = await GetRallaniaCloudUserSessionAsync();
			}

			try
			{
				var awsCredentials = await _credentials.GetCredentialsAsync();

				return new Tuple<ImmutableCredentials, RallaniaCloudUserSession>(awsCredentials, session);
			}
			catch (NotAuthorizedException)
			{
				// A rejected login token surfaces to callers as InvalidSessionException, so they
				// can prompt for a fresh login.
				throw new InvalidSessionException();
			}
			catch (Exception)
			{
				throw;
			}

		}

        internal async Task<RallaniaCloudUserSession> GetRallaniaCloudUserSessionAsync()
        {
            var isNewLogin = await _userPool.RefreshSessionIfNeededAsync();

            var user = _userPool.CurrentUser;
            // Requires the pool to have a current user. Callers on the Federated path check for a
            // confirmed user first.
            var session = user.Session;

            // A new session means a new IdToken, so the credentials holding the old login are
            // replaced instead of updated.
            if (isNewLogin) // This is a new session ID, and thus, new credentials.
            {
                _credentials = new CloudCredentials(_identityPoolId, _region)
                {
                    CredentialStore = _credentialStorage,
                };
                _credentials.Clear();
                _credentials.AddLogin(UserPoolProviderName, session.IdToken);
            }

			return session;
        }

        /// <summary>
        /// Signs the request using the current user (if any).
        /// </summary>
        /// <param name="request">The <see cref="IRequest"/> to sign</param>
        /// <remarks>
        /// <para>The token used to sign the request depends on the <see cref="IRequest.SigningType"/> property.
        /// This signing is required for backend requests with user identification and/or Federation AWS Identity credentials.
        /// </para>
        /// </remarks>
        public async Task SignRequestAsync(IRequest request)
        {
            // First, add the device ID as per the backend requirements.
            request.Headers.Add(RallaniaCloudDeviceHeader, _deviceHeader);

            // Now, determine how the request should be signed.
            RequestSigningType signingType = request.SigningType;

            // Signing types not listed here get only the device header.
            switch (signingType)
            {
                case RequestSigningType.None:
                    {
                        break;
                    }
                case RequestSigningType.Federated:
                    {
                        var credentials = await GetFederatedCredentialsAsync();

                        var awsCredentials = credentials.Item1;
                        var session = credentials.Item2;

                        // Headers must be in place before Sign runs so the signer sees them. The
                        // device header is added at the top of the method for the same reason.
                        request.Headers.Add("x-amz-security-token", awsCredentials.Token);
                        if (session != null)
                        {
                            request.Headers.Add(RallaniaCloudTokenHeader, session.IdToken);
                        }

                        var signer = new AWS4Signer();
                        signer.Sign(request, _signerConfig, null, awsCredentials.AccessKey, awsCredentials.SecretKey);

                        break;
                    }
                case RequestSigningType.RallaniaCloudProvider:
                    {
                        var session = await GetRallaniaCloudUserSessionAsync();

                        // The raw IdToken is sent with no scheme prefix.
                        request.Headers.Add("Authorization", session.IdToken);

                        break;
                    }
            }
        }

		internal string UserPoolProviderName
		{
			get
			{
				return String.Format(CultureInfo.InvariantCulture,
									 "cognito-idp.{0}.amazonaws.com/{1}",
									 _region.SystemName,
									 _userPoolId);
			}
		}
    }
}
