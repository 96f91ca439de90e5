/*
 * Checks AWS4Signer against fixed signatures and against the live clock. In the theory, a preset
 * X-Amz-Date header, a fixed key pair, the us-east-1 region and a service name make the signature
 * deterministic, so the Authorization header must match exactly. The fact leaves the date out and
 * checks that the signer fills in Host, stamps X-Amz-Date itself and lists every header already on
 * the request in SignedHeaders.
 */
using System;
using System.Net.Http;
using Amazon;
using Rallania.Cloud.Auth.Signing;
using Rallania.Cloud.Core;
using Rallania.Cloud.Net;
using Xunit;

namespace ElnoRex.Tests.Cloud.Net
{
    public class AWS4SignerTests
    {
        // The AWS Signature Version 4 test suite: its keys, region, service, date and expected
        // Authorization headers (get-vanilla, get-vanilla-empty-query-key, post-vanilla).
        [Theory]
        [InlineData("GET", "https://example.amazonaws.com/", "5fa00fa31553b73ebf1942676e86291e8372ff2a2260956d9b8aae1d763fbf31")]
        [InlineData("GET", "https://example.amazonaws.com/?Param1=value1", "a67d582fa61cc504c4bae71f336f98b97f1ea3c7a6bfe1b6e45aec72011b9aeb")]
        [InlineData("POST", "https://example.amazonaws.com/", "5da7c1a2acd57cee7505fc6676e4e544621c30862966e37dddb68e92efbe5d6b")]
        public void Sign_MatchesThePublishedTestSuite(string method, string uri, string signature)
        {
            var request = new CloudHttpClientEmptyRequest { HttpMethod = new HttpMethod(method), RequestUri = new Uri(uri) };
            // The signer keeps a date header that is already set instead of stamping the current
            // time; without this the expected signatures could not be fixed.
            request.Headers.Add("X-Amz-Date", "20150830T123600Z");
            // AuthenticationServiceName sets the service part of the credential scope; the second
            // test shows that the default is execute-api.
            var config = new CloudClientConfig(RegionEndpoint.USEast1) { AuthenticationServiceName = "service" };

            new AWS4Signer().Sign(request, config, null, "AKIDEXAMPLE", "wJalrXUtnFEMI/K7MDENG+bPxRfiCYEXAMPLEKEY");

            Assert.Equal("example.amazonaws.com", request.Headers["Host"]);
            Assert.Equal("AWS4-HMAC-SHA256 Credential=AKIDEXAMPLE/20150830/us-east-1/service/aws4_request, SignedHeaders=host;x-amz-date, Signature=" + signature,
                request.Headers["Authorization"]);
        }

        [Fact]
        public void Sign_CoversEveryHeaderAddedBeforeItAndStampsTheCurrentTime()
        {
            var request = new CloudHttpClientEmptyRequest { HttpMethod = HttpMethod.Get, RequestUri = new Uri("http://127.0.0.1:5000/v1/users/me") };
            request.Headers.Add("Rallania-Cloud-Device", "os=android; id=1");
            request.Headers.Add("x-amz-security-token", "token");
            // Read before signing so that the scope date can be matched; a run that crosses
            // midnight UTC would see a different day.
            var before = DateTime.UtcNow.ToString("yyyyMMdd");

            new AWS4Signer().Sign(request, new CloudClientConfig(RegionEndpoint.USEast1), null, "AK", "SK");

            Assert.Equal("127.0.0.1:5000", request.Headers["Host"]);
            Assert.StartsWith(before + "T", request.Headers["X-Amz-Date"]);
            // Header names appear lowercased and sorted in SignedHeaders, so the device and
            // security-token headers fall on either side of host and x-amz-date.
            Assert.Matches("^AWS4-HMAC-SHA256 Credential=AK/" + before + "/us-east-1/execute-api/aws4_request, SignedHeaders=host;rallania-cloud-device;x-amz-date;x-amz-security-token, Signature=[0-9a-f]{64}$",
                request.Headers["Authorization"]);
        }
    }
}
