/*
 * Drives AuthenticationService.SignRequestAsync for each signing type, using the sign-up,
 * confirmation and login flow and the credential store _store from the CognitoSandbox base.
 * LogInAsync creates and confirms a fresh account, logs in and reads the saved session back from
 * the store. Every request gets a device header built from the stored device id. None adds nothing
 * more; RallaniaCloudProvider adds the raw id token; Federated adds a security token and an AWS4
 * signature, plus the user's id token when a user is logged in.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Auth.Providers.RallaniaCloud;
using Rallania.Cloud.Auth.Signing;
using Rallania.Cloud.Core;
using Rallania.Cloud.Net;
using Xunit;

namespace ElnoRex.Tests.Cloud.Net
{
    /// <summary>
    /// AuthenticationService.SignRequestAsync on the credential store and the Cognito stand-ins.
    /// </summary>
    [Collection("running app")]
    public sealed class SignRequestTests : CognitoSandbox
    {
        /// <summary>
        /// Shared by most tests; the session it saves on login is read back through _store.
        /// </summary>
        readonly AuthenticationService _service;

        public SignRequestTests()
        {
            _service = NewService();
        }

        async Task<RallaniaCloudUserSession> LogInAsync()
        {
            var email = NewEmail();
            await _service.SignUpAsync(email, Password);
            // The sign-up code is looked up by email, so the account is confirmed before login is
            // tried.
            await _service.ConfirmSignupAsync(Code("signup", email));
            await _service.LoginAsync(email, Password);
            string username;
            RallaniaCloudUserSession session;
            // Read from the store rather than from the service, so the test also proves that login
            // saved the session under the user pool id.
            Assert.True(_store.RetrieveUserSession(UserPoolId, out username, out session));
            return session;
        }

        static CloudHttpClientEmptyRequest Request(RequestSigningType signingType)
        {
            // The same URI, query included, for every test, so only the signing type varies.
            return new CloudHttpClientEmptyRequest { HttpMethod = HttpMethod.Get, RequestUri = new Uri("http://127.0.0.1:5000/v1/users/me?limit=5"), SigningType = signingType };
        }

        string DeviceHeader()
        {
            string deviceId;
            Assert.True(_store.RetrieveCurrentDeviceId(out deviceId));
            // The expected device header value is os=android; id= followed by the stored device
            // id.
            return "os=android; id=" + deviceId;
        }

        [Fact]
        public async Task None_AddsOnlyTheDeviceHeader_TheSameForTheNextServiceOnTheStore()
        {
            var first = Request(RequestSigningType.None);
            var second = Request(RequestSigningType.None);

            await _service.SignRequestAsync(first);
            // A second service on the same store must reuse the stored device id instead of making
            // a new one.
            await NewService().SignRequestAsync(second);

            // None adds exactly one header: no Authorization, no date and no token.
            Assert.Equal(new[] { "Rallania-Cloud-Device" }, first.Headers.Keys);
            Assert.Equal(DeviceHeader(), first.Headers["Rallania-Cloud-Device"]);
            Assert.Equal(first.Headers["Rallania-Cloud-Device"], second.Headers["Rallania-Cloud-Device"]);
        }

        [Fact]
        public async Task RallaniaCloudProvider_SendsTheRawIdTokenAsAuthorization()
        {
            var session = await LogInAsync();
            var request = Request(RequestSigningType.RallaniaCloudProvider);

            await _service.SignRequestAsync(request);

            // Sorted so the check does not depend on the order headers were added.
            Assert.Equal(new[] { "Authorization", "Rallania-Cloud-Device" }, request.Headers.Keys.OrderBy(key => key));
            // The id token is sent as is, with no scheme prefix.
            Assert.Equal(session.IdToken, request.Headers["Authorization"]);
        }

        [Fact]
        public async Task Federated_ForAGuest_SignsTheDeviceAndSecurityTokenHeadersWithoutAUserToken()
        {
            var request = Request(RequestSigningType.Federated);

            await _service.SignRequestAsync(request);

            Assert.Equal(DeviceHeader(), request.Headers["Rallania-Cloud-Device"]);
            // A guest has no user token, yet still gets temporary keys whose security token is
            // signed.
            Assert.False(request.Headers.ContainsKey("Rallania-Cloud-Token"));
            Assert.NotEmpty(request.Headers["x-amz-security-token"]);
            // Temporary access key ids start with ASIA; SignedHeaders lists exactly the guest's
            // headers.
            Assert.Matches(@"^AWS4-HMAC-SHA256 Credential=ASIA\w+/\d{8}/us-east-1/execute-api/aws4_request, SignedHeaders=host;rallania-cloud-device;x-amz-date;x-amz-security-token, Signature=[0-9a-f]{64}$",
                request.Headers["Authorization"]);
        }

        [Fact]
        public async Task Federated_AfterASignUpOverALoggedInUser_DropsThatUsersKeys()
        {
            await LogInAsync();
            var before = Request(RequestSigningType.Federated);
            await _service.SignRequestAsync(before);

            // Signing up while logged in drops the current user's session, so the next Federated
            // request goes out as a guest with a different security token.
            await _service.SignUpAsync(NewEmail(), Password);
            var after = Request(RequestSigningType.Federated);
            await _service.SignRequestAsync(after);

            Assert.False(after.Headers.ContainsKey("Rallania-Cloud-Token"));
            Assert.NotEqual(before.Headers["x-amz-security-token"], after.Headers["x-amz-security-token"]);
        }

        [Fact]
        public async Task WithoutACredentialStore_AUserLogsInAndSignsFederated()
        {
            var email = NewEmail();
            // Built without a credential store, so the session lives only in this service
            // instance.
            var service = new AuthenticationService(Configuration());
            await service.SignUpAsync(email, Password);
            await service.ConfirmSignupAsync(Code("signup", email));
            await service.LoginAsync(email, Password);
            var request = Request(RequestSigningType.Federated);

            await service.SignRequestAsync(request);

            Assert.NotEmpty(request.Headers["Rallania-Cloud-Token"]);
            Assert.NotEmpty(request.Headers["x-amz-security-token"]);
        }

        [Fact]
        public async Task Federated_ForAUser_SignsItsIdTokenWithTheUsersFederatedKeys()
        {
            var session = await LogInAsync();
            var request = Request(RequestSigningType.Federated);

            await _service.SignRequestAsync(request);

            // The user's federated keys are fetched from the service again so the signature can be
            // rebuilt independently.
            var keys = await (await _service.GetUserSessionCredentialsAsync()).GetCredentialsAsync();
            Assert.Equal(session.IdToken, request.Headers["Rallania-Cloud-Token"]);
            Assert.Equal(keys.Token, request.Headers["x-amz-security-token"]);
            var expected = Request(RequestSigningType.Federated);
            // Every header except Authorization is copied, including the date, so re-signing the
            // copy with the same keys must give the identical signature.
            foreach (var header in request.Headers.Where(header => header.Key != "Authorization"))
            {
                expected.Headers.Add(header.Key, header.Value);
            }
            new AWS4Signer().Sign(expected, new CloudClientConfig(RegionEndpoint.USEast1), null, keys.AccessKey, keys.SecretKey);
            Assert.Contains("SignedHeaders=host;rallania-cloud-device;rallania-cloud-token;x-amz-date;x-amz-security-token,", request.Headers["Authorization"]);
            Assert.Equal(expected.Headers["Authorization"], request.Headers["Authorization"]);
        }
    }
}
