using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rallania.Cloud.Auth.Exceptions;
using Rallania.Cloud.Core;

namespace Rallania.Cloud.Auth.Providers.RallaniaCloud
{
    /// <summary>
    /// The user pool as AuthenticationService sees it: creates the <see cref="RallaniaCloudUser"/>s,
    /// turns the pool's errors that reach it into the Rallania exceptions, and keeps the logged-in
    /// user's session in the credential store, so it survives a restart until Logout; with no store,
    /// nothing is kept.
    /// </summary>
    internal class RallaniaCloudUserPool
    {
        private string _userPoolId;
        private string _userPoolClientId;
        private string _userPoolClientSecret;
        private ICredentialStore _credentialStore;
        private AmazonCognitoIdentityProviderClient _client;

        public RallaniaCloudUserPool(CloudConfiguration configuration, ICredentialStore credentialStore)
        {
            _userPoolId = configuration.UserPoolId;
            _userPoolClientId = configuration.UserPoolClientId;
            _userPoolClientSecret = configuration.UserPoolClientSecret;
            _credentialStore = credentialStore;
            _client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), configuration.Region.ToAWSRegion());
        }

        /// <summary>
        /// The user signed up, logged in or restored last; null when there is none.
        /// </summary>
        public RallaniaCloudUser CurrentUser { get; private set; }

        private RallaniaCloudUser User
        {
            get {
                if (CurrentUser == null) {
                    throw new InvalidUserException();
                }
                return CurrentUser;
            }
        }

        public async Task<RallaniaCloudUser> SignUpAsync(string username, string password, IDictionary<string, string> attributes, IDictionary<string, string> validationData)
        {
            try {
                SignUpRequest request = new SignUpRequest();
                request.ClientId = _userPoolClientId;
                request.SecretHash = RallaniaCloudUser.calculateSecretHash(username, _userPoolClientId, _userPoolClientSecret);
                request.Username = username;
                request.Password = password;
                request.UserAttributes = toAttributeTypes(attributes);
                request.ValidationData = toAttributeTypes(validationData);

                SignUpResponse response = await _client.SignUpAsync(request);

                CurrentUser = new RallaniaCloudUser(_userPoolId, _userPoolClientId, _userPoolClientSecret, username,
                    response.UserConfirmed ? UserStatus.Confirmed : UserStatus.Unconfirmed, null, _client);
                return CurrentUser;
            }
            catch (UsernameExistsException) {
                throw new UserExistsException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.InvalidPasswordException) {
                throw new PasswordPolicyException();
            }
            catch (InvalidParameterException) {
                // The e-mail is the one attribute the pool checks at sign-up.
                throw new InvalidEmailAddressException();
            }
        }

        public async Task ConfirmSignUpAsync(string confirmationCode)
        {
            try {
                await User.ConfirmSignUpAsync(confirmationCode);
            }
            catch (ExpiredCodeException) {
                throw new ExpiredVerificationCodeException();
            }
            catch (NotAuthorizedException) {
                // The pool refuses to confirm a user it already holds as confirmed.
                throw new ConfirmedUserException();
            }
        }

        public Task ResendConfirmationCodeAsync()
        {
            return User.ResendConfirmationCodeAsync();
        }

        public async Task<RallaniaCloudUser> LoginAsync(string username, string password)
        {
            RallaniaCloudUser user = newUser(username);
            try {
                // A challenge other than the password verifier leaves no session.
                if (null == await user.LoginAsync(username, password)) {
                    throw new InvalidSessionException();
                }
            }
            catch (UserNotConfirmedException) {
                throw new UnconfirmedUserException();
            }

            CurrentUser = user;
            // Username is the pool's own name for the user by now, also when the e-mail was typed.
            _credentialStore?.StoreUserSession(_userPoolId, user.Username, user.Session);
            return user;
        }

        /// <summary>
        /// The user of the session kept in the store; InvalidUserException when none is kept or
        /// there is no store.
        /// The session is refreshed by the next <see cref="RefreshSessionIfNeededAsync"/>.
        /// </summary>
        public Task<RallaniaCloudUser> RestoreLoginAsync()
        {
            string username;
            RallaniaCloudUserSession session;
            if (_credentialStore == null || !_credentialStore.RetrieveUserSession(_userPoolId, out username, out session)) {
                throw new InvalidUserException();
            }

            CurrentUser = new RallaniaCloudUser(_userPoolId, _userPoolClientId, _userPoolClientSecret, username, UserStatus.Confirmed, session, _client);
            return Task.FromResult(CurrentUser);
        }

        /// <summary>
        /// Refreshes the current user's session when it is about to expire and keeps the new one.
        /// A refused refresh forgets the user and the kept session, so the app goes on anonymous.
        /// </summary>
        public async Task<bool> RefreshSessionIfNeededAsync()
        {
            RallaniaCloudUser user = User;
            try {
                bool refreshed = await user.RefreshSessionIfNeededAsync();
                if (refreshed) {
                    _credentialStore?.StoreUserSession(_userPoolId, user.Username, user.Session);
                }
                return refreshed;
            }
            catch (InvalidSessionException) {
                forget();
                throw;
            }
        }

        public async Task ForgotPasswordAsync(string username)
        {
            try {
                await newUser(username).ForgotPasswordAsync();
            }
            catch (InvalidParameterException) {
                // No verified e-mail to send the code to: the user never confirmed.
                throw new UnconfirmedUserException();
            }
        }

        public async Task ConfirmPasswordAsync(string username, string newPassword, string confirmationCode)
        {
            try {
                await newUser(username).ConfirmPasswordAsync(newPassword, confirmationCode);
            }
            catch (UserNotFoundException) {
                throw new InvalidUserException();
            }
        }

        public async Task ChangePasswordAsync(string previousPassword, string proposedPassword)
        {
            await RefreshSessionIfNeededAsync();
            await User.ChangePasswordAsync(previousPassword, proposedPassword);
        }

        public async Task UpdateEmailAsync(string newEmail)
        {
            await RefreshSessionIfNeededAsync();
            try {
                await User.UpdateEmailAsync(newEmail);
            }
            catch (AliasExistsException) {
                throw new UserExistsException();
            }
            catch (NotAuthorizedException) {
                throw new InvalidSessionException();
            }
        }

        public async Task VerifyEmailAsync(string verificationCode)
        {
            await RefreshSessionIfNeededAsync();
            try {
                await User.VerifyEmailAsync(verificationCode);
            }
            catch (AliasExistsException) {
                throw new UserExistsException();
            }
            catch (NotAuthorizedException) {
                throw new InvalidSessionException();
            }
        }

        public void Logout()
        {
            if (CurrentUser != null) {
                CurrentUser.Logout();
            }
            forget();
        }

        private void forget()
        {
            CurrentUser = null;
            _credentialStore?.ClearUserSession(_userPoolId);
        }

        private RallaniaCloudUser newUser(string username)
        {
            return new RallaniaCloudUser(_userPoolId, _userPoolClientId, _userPoolClientSecret, username, _client);
        }

        private static List<AttributeType> toAttributeTypes(IDictionary<string, string> attributes)
        {
            return (attributes ?? new Dictionary<string, string>())
                .Select(attribute => new AttributeType { Name = attribute.Key, Value = attribute.Value })
                .ToList();
        }
    }
}
