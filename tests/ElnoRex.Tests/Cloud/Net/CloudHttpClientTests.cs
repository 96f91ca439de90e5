/*
 * Runs CloudHttpClient against an in-process HttpMessageHandler and a signer that records what it
 * signed, so no network or keys are needed. Each test builds the client through Client, which
 * replaces _backend, then inspects the HttpRequestMessage and body text the handler captured. The
 * tests cover URL building from endpoint, version, path template and query; JSON request and
 * response bodies; sending to a given page URI and reading its Link header; and turning a failed
 * status into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Auth.Signing;
using Rallania.Cloud.Core;
using Rallania.Cloud.Net;
using Xunit;

namespace ElnoRex.Tests.Cloud.Net
{
    public class CloudHttpClientTests
    {
        /// <summary>
        /// Writes the signing type and absolute URI into a header, so the tests can see that
        /// signing ran before sending and saw the final URI.
        /// </summary>
        sealed class RecordingSigner : ICloudSigner
        {
            public IRequest Signed;

            public Task SignRequestAsync(IRequest request)
            {
                Signed = request;
                request.Headers.Add("X-Signed-As", request.SigningType + " " + request.RequestUri.AbsoluteUri);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Captures the outgoing message and its body text, then answers with the function the test
        /// supplied.
        /// </summary>
        sealed class Backend : HttpMessageHandler
        {
            readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;
            public HttpRequestMessage Request;
            public string Body;

            public Backend(Func<HttpRequestMessage, HttpResponseMessage> answer)
            {
                _answer = answer;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                // Read inside SendAsync so the test can compare the exact text sent; null marks a
                // request without content.
                Body = request.Content == null ? null : await request.Content.ReadAsStringAsync();
                var response = _answer(request);
                // Links the answer back to the request, as a response from a real transport
                // carries it.
                response.RequestMessage = request;
                return response;
            }
        }

        readonly RecordingSigner _signer = new RecordingSigner();
        /// <summary>
        /// Replaced on every Client call; tests read it after the request completes.
        /// </summary>
        Backend _backend;

        CloudHttpClient Client(Func<HttpRequestMessage, HttpResponseMessage> answer)
        {
            _backend = new Backend(answer);
            var configuration = new CloudConfiguration { ApiEndpoint = new Uri("http://127.0.0.1:5000"), ApiVersion = "v1" };
            return new CloudHttpClient(configuration, _signer, new HttpClient(_backend));
        }

        static HttpResponseMessage Json(string json, string link = null)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (link != null)
            {
                // Added without validation so that the Link values reach the client exactly as the
                // test wrote them, including the unquoted rel form.
                response.Headers.TryAddWithoutValidation("Link", link);
            }
            return response;
        }

        [Fact]
        public async Task ExecuteRequest_SendsPathAndQueryBelowEndpointAndVersion_SignedFederatedByDefault()
        {
            var client = Client(request => Json("[]"));
            var request = new CloudHttpClientJsonRequest
            {
                HttpMethod = HttpMethod.Get,
                Path = "/users/{0}/events/{1}/performances",
                PathParameters = new List<string> { "me", "a b/c" },
                QueryStringParameters = new Dictionary<string, string> { { "limit", "10" }, { "q", "x&y=z" } },
            };

            await client.ExecuteRequestAsync<CloudHttpClientJsonResponse<IList<object>>>(request);

            // Path parameters are escaped as single segments, so "a b/c" becomes a%20b%2Fc instead
            // of adding a path level; query values are escaped as well, so the & and = in "x&y=z"
            // cannot start new parameters.
            const string expected = "http://127.0.0.1:5000/v1/users/me/events/a%20b%2Fc/performances?limit=10&q=x%26y%3Dz";
            Assert.Equal(expected, _backend.Request.RequestUri.AbsoluteUri);
            Assert.Same(request, _signer.Signed);
            // A request without a SigningType is signed as Federated, and the header shows that
            // the signer saw the full URI.
            Assert.Equal(new[] { "Federated " + expected }, _backend.Request.Headers.GetValues("X-Signed-As"));
            // A GET with no data sends no content at all.
            Assert.Null(_backend.Body);
        }

        [Fact]
        public async Task ExecuteRequest_PostsTheJsonBodyAndReadsTheJsonAnswer()
        {
            var client = Client(request => Json("{\"voteId\":\"v1\",\"coins\":7}"));
            var request = new CloudHttpClientJsonRequest { HttpMethod = HttpMethod.Post, Path = "/users/me/votes", SigningType = RequestSigningType.None };
            // The dictionary is serialised as the JSON body; the exact text comparison below
            // expects the keys in insertion order.
            await request.ConsumeDataAsync(new Dictionary<string, object> { { "songId", "s1" }, { "voteCount", 5 } });

            var response = await client.ExecuteRequestAsync<CloudHttpClientJsonResponse<Dictionary<string, object>>>(request);

            Assert.Equal(HttpMethod.Post, _backend.Request.Method);
            Assert.Equal("http://127.0.0.1:5000/v1/users/me/votes", _backend.Request.RequestUri.AbsoluteUri);
            Assert.Equal("{\"songId\":\"s1\",\"voteCount\":5}", _backend.Body);
            Assert.Equal("application/json", _backend.Request.Content.Headers.ContentType.MediaType);
            // Even with SigningType None the signer is still called, and it receives None as the
            // type.
            Assert.StartsWith("None ", _backend.Request.Headers.GetValues("X-Signed-As").Single());
            Assert.Equal("v1", response.Data["voteId"]);
            // JSON integers come back as long, so 7L is expected, not 7.
            Assert.Equal(7L, response.Data["coins"]);
        }

        /// <summary>
        /// Rows: no Link gives no next; a quoted next; a next listed after a prev; an unquoted rel
        /// with a path-only URI, resolved against the endpoint host; only a prev gives null.
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData("<http://127.0.0.1:5000/v1/users/me/votes?after=9>; rel=\"next\"", "http://127.0.0.1:5000/v1/users/me/votes?after=9")]
        [InlineData("<http://127.0.0.1:5000/v1/a?p=1>; rel=\"prev\", <http://127.0.0.1:5000/v1/a?p=3>; rel=\"next\"", "http://127.0.0.1:5000/v1/a?p=3")]
        [InlineData("</v1/a?p=2>; rel=next", "http://127.0.0.1:5000/v1/a?p=2")]
        [InlineData("<http://127.0.0.1:5000/v1/a?p=1>; rel=\"prev\"", null)]
        public async Task ExecuteRequest_FollowsAPagingLinkAsGivenAndReadsTheNextLink(string link, string next)
        {
            var client = Client(request => Json("[]", link));
            var page = new Uri("http://127.0.0.1:5000/v1/users/me/votes?after=3&limit=2");

            // A request built from a full page URI is sent to that URI unchanged, with no
            // endpoint, version or path added.
            var response = await client.ExecuteRequestAsync<CloudHttpClientJsonResponse<IList<object>>>(new CloudHttpClientJsonRequest(page) { HttpMethod = HttpMethod.Get });

            Assert.Equal(page, _backend.Request.RequestUri);
            Assert.Equal(next == null ? null : new Uri(next), response.GetLinkWithType(LinkRelationType.Next));
        }

        [Theory]
        [InlineData(HttpStatusCode.NotFound)]
        [InlineData(HttpStatusCode.PreconditionFailed)]
        [InlineData(HttpStatusCode.InternalServerError)]
        public async Task ExecuteRequest_ThrowsTheStatusOfAFailedAnswer(HttpStatusCode status)
        {
            var client = Client(request => new HttpResponseMessage(status));
            // The {0} placeholder takes PathParameters[0], giving /v1/users/me.
            var request = new CloudHttpClientEmptyRequest { HttpMethod = HttpMethod.Delete, Path = "/users/{0}", PathParameters = new List<string> { "me" } };

            var failure = await Assert.ThrowsAsync<CloudHttpClientRequestException>(() => client.ExecuteRequestAsync<CloudHttpClientEmptyResponse>(request));

            // Client and server errors alike surface as CloudHttpClientRequestException carrying
            // the response status.
            Assert.Equal(status, failure.StatusCode);
        }
    }
}
