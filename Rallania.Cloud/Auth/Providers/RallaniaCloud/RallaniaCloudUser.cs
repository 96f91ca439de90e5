/*
 * Represents one user of a Cognito user pool and carries out the pool calls for that user: SRP
 * login, token refresh, sign-up confirmation, password reset and change, and email update and
 * verification. Every request that needs a secret hash reads a cached value. The Username setter
 * recomputes that value, so a name taken from a login challenge or from token claims carries into
 * later calls. A successful login or refresh decodes the ID token, copies its claims into the
 * properties, marks the user Confirmed and replaces Session. Calls that need an access token read
 * it from that Session. Service exceptions are translated into the application's own auth
 * exceptions.
 */
using Rallania.Cloud.Cryptography;

using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Util;
using Amazon.Runtime;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;

using Rallania.Cloud.Auth.Exceptions;

namespace Rallania.Cloud.Auth.Providers.RallaniaCloud
{
    internal class RallaniaCloudUser: ICloudUser
    {
        private string _userPoolId;
        private string _userPoolClientId;
        private string _userPoolClientSecret;
        private string _username;
        private string _preferred_username;
        private string _email;
        private bool _emailVerified;
        /// <summary>
        /// Cached HMAC of the current username, kept in step by the Username setter; it is null
        /// while the username is null.
        /// </summary>
        private string _secretHash;
        /// <summary>
        /// Starts as Unknown with the short constructor; only ConfirmSignUpAsync, the
        /// already-confirmed path of ResendConfirmationCodeAsync and a successful token result
        /// change it.
        /// </summary>
        private UserStatus _status;

        private AmazonCognitoIdentityProviderClient _client;
        /// <summary>
        /// A null session means signed out; IsSignedIn, RefreshSessionIfNeededAsync and the
        /// access-token calls all depend on it.
        /// </summary>
        private RallaniaCloudUserSession _session;

        /// <summary>
        /// Creates a user with Unknown status and no session, so ConfirmSignUpAsync and
        /// ResendConfirmationCodeAsync reject it until the other constructor is used with
        /// Unconfirmed.
        /// </summary>
        public RallaniaCloudUser(string userPoolId, string userPoolClientId, string userPoolClientSecret, string username,
            AmazonCognitoIdentityProviderClient client)
            : this (userPoolId, userPoolClientId, userPoolClientSecret, username, UserStatus.Unknown, null, client)
        {
        }

        public RallaniaCloudUser (string userPoolId, string userPoolClientId, string userPoolClientSecret,
            string username, UserStatus status, RallaniaCloudUserSession session, AmazonCognitoIdentityProviderClient client)
        {
            _userPoolId = userPoolId;
            _userPoolClientId = userPoolClientId;
            _userPoolClientSecret = userPoolClientSecret;
            // The client ID and secret must already be assigned here, because the Username setter
            // hashes with them and calculateSecretHash throws when either is null.
            Username = username;
            Status = status;
            Session = session;
            _client = client;
        }

        public string Username
        {
            get { return _username; }
            private set
            {
                _username = value;
                // Recomputing on every set keeps SECRET_HASH matched to whichever name the next
                // request sends.
                _secretHash = calculateSecretHash(value, _userPoolClientId, _userPoolClientSecret);
            }
        }

        private string SecretHash
        {
            get { return _secretHash; }
        }

        public string PreferredUsername
        {
            get { return _preferred_username; }
            private set { _preferred_username = value; }
        }

        public string Email
        {
            get { return _email; }
            private set { _email = value; }
        }

        public bool EmailVerified
        {
            get { return _emailVerified; }
            private set { _emailVerified = value; }
        }

        public  RallaniaCloudUserSession Session { get { return _session; } private set { _session = value; } }

        /// <summary>
        /// Only checks that a session object exists; it does not look at token expiry.
        /// </summary>
        public bool IsSignedIn { get { return null != Session; } }

        public UserStatus Status { get { return _status; } private set { _status = value; } }

        // See
        // http://docs.aws.amazon.com/cognito-user-identity-pools/latest/APIReference/Welcome.html
        //
        // Current AWS Cognito .NET API is not very helpful:
        //   It performs password hashing and response result hashing client side (without security benefit)
        //   It doesn't properly decode JWT tokens
        //
        // We're implementing the latest calls to work around these issues

        // ICloudUser

        public async Task ForgotPasswordAsync()
        {
            try {
                // Asks the service to start a password reset; the code it sends out is later
                // passed with the new password to ConfirmPasswordAsync. Exceptions not caught here
                // pass through unchanged.
                ForgotPasswordRequest request = new ForgotPasswordRequest();
                request.ClientId = _userPoolClientId;
                request.SecretHash = SecretHash;
                request.Username = Username;

                await _client.ForgotPasswordAsync(request);
            }
            catch (UserNotFoundException) {
                throw new InvalidUserException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.LimitExceededException) {
                throw new Rallania.Cloud.Auth.Exceptions.LimitExceededException();
            }
        }

        public async Task ConfirmPasswordAsync(string newPassword, string confirmationCode)
        {
            try {
                // Both InvalidParameterException and InvalidPasswordException are reported as
                // PasswordPolicyException, so callers cannot tell them apart.
                ConfirmForgotPasswordRequest request = new ConfirmForgotPasswordRequest();
                request.ClientId = _userPoolClientId;
                request.ConfirmationCode = confirmationCode;
                request.Username = Username;
                request.Password = newPassword;
                request.SecretHash = SecretHash;

                await _client.ConfirmForgotPasswordAsync(request);
            }
            catch (InvalidParameterException) {
                throw new PasswordPolicyException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.InvalidPasswordException) {
                throw new PasswordPolicyException();
            }
            catch (CodeMismatchException) {
                throw new InvalidVerificationCodeException();
            }
            catch (ExpiredCodeException) {
                throw new ExpiredVerificationCodeException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.LimitExceededException) {
                throw new Rallania.Cloud.Auth.Exceptions.LimitExceededException();
            }
        }

        /// <summary>
        /// Two-step SRP login: InitiateAuth sends the public value A, and the reply's challenge is
        /// answered with a signature derived from the password. On success the tokens are stored in
        /// Session and returned; any other outcome returns null and leaves the state from before
        /// the call in place.
        /// </summary>
        public async Task<RallaniaCloudUserSession> LoginAsync(string username, string password){
            try {
                // The name given is the one logged in; setting it also recomputes the secret hash.
                Username = username;

                // SRP needs the key from the same secret behind the A value sent first, so this
                // one helper object is used for both requests.
                AuthenticationHelper helper = new AuthenticationHelper(_userPoolId);

                // Construct and send InitiateAuth request
                //
                InitiateAuthRequest request = createInitiateAuthRequest(helper);

                InitiateAuthResponse response = await _client.InitiateAuthAsync(request);

                // Construct and send response to authenticate Auth challenge
                //
                if (response.ChallengeName.Equals("PASSWORD_VERIFIER")) {
                    if (null == password) {
                        throw new InvalidUsernamePasswordException();
                    }

                    RespondToAuthChallengeRequest authChallengeRequest = createUserSrpAuthRequest(password, response, helper);
                    RespondToAuthChallengeResponse authChallengeResponse = await _client.RespondToAuthChallengeAsync(authChallengeRequest);

                    // No further challenge name means the service issued tokens in
                    // AuthenticationResult.
                    if (authChallengeResponse.ChallengeName == null) {
                        UpdateFromAuthenticationResult(authChallengeResponse.AuthenticationResult);

                        return Session;
                    }
                    else {
                        if (authChallengeResponse.ChallengeName.Equals("NEW_PASSWORD_REQUIRED")) {
                            return null;
                        }
                        else {
                            return null;
                        }
                    }
                }
                else {
                    return null;
                }
            }
            catch (Amazon.CognitoIdentityProvider.Model.PasswordResetRequiredException) {
                throw new Rallania.Cloud.Auth.Exceptions.PasswordResetRequiredException();
            }
            catch (NotAuthorizedException) {
                // Be deliberately ambiguous about errors
                throw new InvalidUsernamePasswordException();
            }
            catch (UserNotFoundException) {
                // Be deliberately ambiguous about errors
                throw new InvalidUsernamePasswordException();
            }
        }

        /// <summary>
        /// Returns true only when a refresh was made. It throws if the user is not Confirmed or has
        /// no session, so it is meant to be called after a successful login.
        /// </summary>
        public async Task<bool> RefreshSessionIfNeededAsync()
        {
            bool refreshed = false;
            if (Status != UserStatus.Confirmed) {
                throw new UnconfirmedUserException();
            }
            else if (Session == null) {
                throw new InvalidSessionException();
            }
            else if (Session.NeedsRefresh) {
                // The new tokens reach Session through UpdateFromAuthenticationResult, which
                // RefreshTokenAsync calls.
                await RefreshTokenAsync(Session.RefreshToken);
                refreshed = true;
            }

            return refreshed;
        }

        public async Task ConfirmSignUpAsync(string confirmationCode)
        {
            // Checked before any request, so a user built with the short constructor (status
            // Unknown) fails here with no service call.
            if (Status != UserStatus.Unconfirmed) {
                throw new System.InvalidOperationException("User status must be unconfirmed to confirm sign up");
            }

            try {
                ConfirmSignUpRequest request = new ConfirmSignUpRequest();
                request.ConfirmationCode = confirmationCode;
                request.ClientId = _userPoolClientId;
                request.ForceAliasCreation = false; // this is for phone no. updating
                request.SecretHash = SecretHash;
                request.Username = Username;

                await _client.ConfirmSignUpAsync(request);
                // The local status advances only after the service has accepted the code.
                Status = UserStatus.Confirmed;
            }
            catch (CodeMismatchException) {
                throw new InvalidVerificationCodeException();
            }
            catch (UserNotFoundException) {
                throw new InvalidUserException();
            }
            catch (AliasExistsException) {
                throw new UserExistsException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.LimitExceededException) {
                throw new Rallania.Cloud.Auth.Exceptions.LimitExceededException();
            }
        }

        public async Task ResendConfirmationCodeAsync()
        {
            // Same precondition as ConfirmSignUpAsync, checked before any service call.
            if (Status != UserStatus.Unconfirmed) {
                throw new System.InvalidOperationException("User status must be unconfirmed to resend confirmation code");
            }

            try {
                ResendConfirmationCodeRequest request = new ResendConfirmationCodeRequest();
                request.ClientId = _userPoolClientId;
                request.SecretHash = SecretHash;
                request.Username = Username;

                await _client.ResendConfirmationCodeAsync(request);
            }
            catch (InvalidParameterException) {
                // This path takes InvalidParameterException to mean the account is already
                // confirmed, so the local status is corrected before throwing.
                Status = UserStatus.Confirmed;
                throw new ConfirmedUserException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.LimitExceededException) {
                throw new Rallania.Cloud.Auth.Exceptions.LimitExceededException();
            }
            catch (UserNotFoundException) {
                throw new InvalidUserException();
            }
        }

        /// <summary>
        /// Needs a signed-in user, because the access token comes from the current session.
        /// </summary>
        public async Task ChangePasswordAsync(string previousPassword, string proposedPassword)
        {
            try {
                ChangePasswordRequest request = new ChangePasswordRequest();
                request.AccessToken = _session.AccessToken;
                request.PreviousPassword = previousPassword;
                request.ProposedPassword = proposedPassword;

                await _client.ChangePasswordAsync(request);
            }
            catch (InvalidParameterException e) {
                // Unfortunately not just a simple password policy error
                if (e.Message != null && e.Message.Contains("previousPassword")) {
                    throw new Rallania.Cloud.Auth.Exceptions.InvalidPasswordException();
                }

                // InvalidParameterException denotes password policy violation of proposedPassword
                throw new PasswordPolicyException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.InvalidPasswordException) {
                throw new PasswordPolicyException();
            }
            catch (NotAuthorizedException) {
                // A rejected access attempt is reported the same way as a wrong current password.
                throw new Rallania.Cloud.Auth.Exceptions.InvalidPasswordException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.LimitExceededException) {
                throw new Rallania.Cloud.Auth.Exceptions.LimitExceededException();
            }
        }

        /// <summary>
        /// Sends only the attribute change. Email and EmailVerified here stay as they are until a
        /// later token's claims are read.
        /// </summary>
        public async Task UpdateEmailAsync(string newEmail)
        {
            try {
                UpdateUserAttributesRequest request = new UpdateUserAttributesRequest();
                request.AccessToken = _session.AccessToken;
                request.UserAttributes = new List<AttributeType> {
                    new AttributeType {
                        Name = "email",
                        Value = newEmail
                    }
                };

                await _client.UpdateUserAttributesAsync(request);
            }
            catch (InvalidParameterException) {
                // otherwise InvalidParameterException if email address is not accepted
                throw new InvalidEmailAddressException();
            }
        }

        public async Task VerifyEmailAsync(string verificationCode)
        {
            try {
                VerifyUserAttributeRequest request = new VerifyUserAttributeRequest();
                // Uses the current session's access token. EmailVerified is not changed here; it
                // is refreshed from the next decoded ID token.
                request.AccessToken = _session.AccessToken;
                request.AttributeName = "email";
                request.Code = verificationCode;

                await _client.VerifyUserAttributeAsync(request);
            }
            catch (CodeMismatchException) {
                throw new InvalidVerificationCodeException();
            }
            catch (Amazon.CognitoIdentityProvider.Model.LimitExceededException) {
                throw new Rallania.Cloud.Auth.Exceptions.LimitExceededException();
            }
            catch (ExpiredCodeException) {
                throw new ExpiredVerificationCodeException();
            }
        }

        /// <summary>
        /// Only drops the local session; no request is sent to the service.
        /// </summary>
        public void Logout()
        {
            Session = null;
        }

        // Internal

        private async Task<RallaniaCloudUserSession> RefreshTokenAsync(string refreshToken)
        {
            // Uses the REFRESH_TOKEN_AUTH flow. Both rejection types are reported as
            // InvalidSessionException, telling the caller to log in again.
            RallaniaCloudUserSession session;

            try {
                InitiateAuthRequest request = new InitiateAuthRequest();
                request.AuthFlow = AuthFlowType.REFRESH_TOKEN_AUTH;
                request.ClientId = _userPoolClientId;

                request.AuthParameters.Add("REFRESH_TOKEN", refreshToken);
                // The secret hash uses the current Username, which the last token decode may have
                // replaced with the cognito:username claim.
                request.AuthParameters.Add("SECRET_HASH", SecretHash);

                InitiateAuthResponse response = await _client.InitiateAuthAsync(request);

                // The old refresh token is passed in so it is kept if the response carries none.
                UpdateFromAuthenticationResult(response.AuthenticationResult, refreshToken);
                session = Session;
            }
            catch (NotAuthorizedException) {
                throw new InvalidSessionException();
            }
            catch (UserNotFoundException) {
                throw new InvalidSessionException();
            }

            return session;
        }

        /// <summary>
        /// Reads the claims from the ID token's middle segment without checking its signature. It
        /// then updates the profile properties, sets Status to Confirmed and replaces Session. The
        /// refreshToken argument is used only when the result has no refresh token of its own.
        /// </summary>
        private void UpdateFromAuthenticationResult(AuthenticationResultType result, string refreshToken = null)
        {
            // Assign main session variables
            //
            string idTokenPayload = result.IdToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // JWT segments are base64url without padding: '-' and '_' are mapped back to base64's
            // '+' and '/' above, and the text is padded to a multiple of 4 so
            // Convert.FromBase64String accepts the length. Example: a 22-character payload has
            // mod4 = 2, so "==" is appended.
            int mod4 = idTokenPayload.Length % 4;
            if (mod4 > 0) {
                idTokenPayload += new string('=', 4 - mod4);
            }
            // After padding, the segment is standard base64 holding UTF-8 JSON.
            byte[] data = System.Convert.FromBase64String(idTokenPayload);
            string decodedString = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
            // Each claim below is applied only when it is present and has the expected JSON type;
            // otherwise the property keeps its previous value.
            var claims = JsonConvert.DeserializeObject<Dictionary<string, object>>(decodedString);

            if (claims.ContainsKey("cognito:username")) {
                string aux = claims["cognito:username"] as string;
                if (aux != null) {
                    // Setting Username here also recomputes the secret hash that later refresh
                    // calls send.
                    Username = aux;
                }
            }

            if (claims.ContainsKey("email")) {
                string aux = claims["email"] as string;
                if (aux != null) {
                    Email = aux;
                }
            }

            if (claims.ContainsKey("email_verified")) {
                // Only a JSON boolean passes this cast; a claim of any other type leaves
                // EmailVerified unchanged.
                bool? aux = claims["email_verified"] as bool?;
                if (aux != null) {
                    EmailVerified = (bool)aux;
                }
            }

            if (claims.ContainsKey("preferred_username")) {
                string aux = claims["preferred_username"] as string;
                if (aux != null) {
                    PreferredUsername = aux;
                }
            }

            // Holding tokens implies a confirmed account, which RefreshSessionIfNeededAsync
            // requires.
            Status = UserStatus.Confirmed;

            // Building a new session object replaces the previous one rather than mutating it.
            Session = (new RallaniaCloudUserSession(
                result.IdToken, result.AccessToken, (result.RefreshToken == null) ? refreshToken : result.RefreshToken, result.ExpiresIn
            ));
        }

        /// <summary>
        /// Builds the PASSWORD_VERIFIER answer: it derives a key from the password and the server's
        /// B and salt, then signs the pool name, SRP user ID, secret block and timestamp with
        /// HMAC-SHA256.
        /// </summary>
        private RespondToAuthChallengeRequest createUserSrpAuthRequest(
            string password, InitiateAuthResponse response, AuthenticationHelper helper){
            // Prepare AuthRequest arguments
            //
            string userIdForSrp = response.ChallengeParameters["USER_ID_FOR_SRP"];
            string secretBlock = response.ChallengeParameters["SECRET_BLOCK"];
            // Adopting the name the service returns means USERNAME and SECRET_HASH in the answer
            // both use it.
            Username = response.ChallengeParameters["USERNAME"];

            // Both B and the salt arrive as hex strings.
            BigInteger srpB = new BigInteger(response.ChallengeParameters["SRP_B"], 16);
            // SRP requires that B is not 0 modulo N; for example, B equal to N itself would give 0
            // here and is rejected.
            if (srpB % helper.N == 0) {
                throw new InternalErrorException("SRP error, B cannot be zero.");
            }

            BigInteger salt = new BigInteger(response.ChallengeParameters["SALT"], 16);
            byte[] key = helper.calculatePasswordAuthenticationKey(userIdForSrp, password, srpB, salt);

            DateTime timestamp = DateTime.UtcNow;
            // Day name, month abbreviation, unpadded day, 24-hour time, the literal UTC and a
            // four-digit year. The invariant culture keeps the names in English whatever the
            // machine's locale.
            string formattedTimestamp = timestamp.ToString("ddd MMM d HH:mm:ss 'UTC' yyyy", CultureInfo.InvariantCulture);

            byte[] payload;
            // BinaryWriter.Write(byte[]) writes raw bytes with no length prefix, so the payload is
            // a plain concatenation in this order.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Takes the text after the first underscore of the pool ID; for example,
                // "region_abc" gives "abc".
                writer.Write(Encoding.UTF8.GetBytes(_userPoolId.Split('_')[1]));
                writer.Write(Encoding.UTF8.GetBytes(userIdForSrp));
                writer.Write(System.Convert.FromBase64String(secretBlock));
                writer.Write(Encoding.UTF8.GetBytes(formattedTimestamp));

                payload = stream.ToArray();
            }

            // The key comes from the password derivation above, so a wrong password yields a
            // signature the service rejects.
            byte[] signature = CryptoUtilFactory.CryptoInstance.HMACSignBinary(payload, key, SigningAlgorithm.HmacSHA256);

            RespondToAuthChallengeRequest authChallengeRequest = new RespondToAuthChallengeRequest();
            authChallengeRequest.ChallengeName = response.ChallengeName;
            authChallengeRequest.ClientId = _userPoolClientId;
            authChallengeRequest.Session = response.Session;

            authChallengeRequest.ChallengeResponses.Add("PASSWORD_CLAIM_SECRET_BLOCK", secretBlock);
            authChallengeRequest.ChallengeResponses.Add("PASSWORD_CLAIM_SIGNATURE", System.Convert.ToBase64String(signature));
            // This must be the exact string that was signed, so the service can rebuild the same
            // payload.
            authChallengeRequest.ChallengeResponses.Add("TIMESTAMP", formattedTimestamp);
            authChallengeRequest.ChallengeResponses.Add("USERNAME", Username);
            authChallengeRequest.ChallengeResponses.Add("SECRET_HASH", SecretHash);

            return authChallengeRequest;
        }

        /// <summary>
        /// Starts the USER_SRP_AUTH flow; the password itself is never sent, only SRP_A as hex from
        /// the helper.
        /// </summary>
        private InitiateAuthRequest createInitiateAuthRequest(AuthenticationHelper helper){
            InitiateAuthRequest request = new InitiateAuthRequest{
                AuthFlow = AuthFlowType.USER_SRP_AUTH,
                ClientId = _userPoolClientId,
                ClientMetadata = null
            };

            request.AuthParameters.Add("USERNAME", Username);
            request.AuthParameters.Add("SECRET_HASH", SecretHash);
            request.AuthParameters.Add("SRP_A", helper.PublicA.ToString(16));

            return request;
        }

        /// <summary>
        /// Returns base64 of HMAC-SHA256 keyed with the client secret over username followed by
        /// client ID. For example, username "alice" and client ID "c1" sign the UTF-8 bytes of
        /// "alicec1".
        /// </summary>
        internal static string calculateSecretHash(string username, string clientId, string clientSecret)
        {
            if (clientId == null)
            {
                throw new InvalidParameterException("clientId cannot be null");
            }
            if (clientSecret == null)
            {
                throw new InvalidParameterException("clientSecret cannot be null");
            }
            // A null username gives a null hash rather than an error, so a user can be built
            // before its name is known; the client ID and secret must still be present.
            if (username == null)
            {
                return null;
            }

            byte[] message = System.Text.Encoding.UTF8.GetBytes(username + clientId);
            byte[] key = System.Text.Encoding.UTF8.GetBytes(clientSecret);

            byte[] signature = CryptoUtilFactory.CryptoInstance.HMACSignBinary(message, key, SigningAlgorithm.HmacSHA256);

            return System.Convert.ToBase64String(signature);
        }
    }
}
