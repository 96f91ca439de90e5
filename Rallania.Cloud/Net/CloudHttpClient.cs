using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Core;

namespace Rallania.Cloud.Net
{
	/// <summary>
	/// Sends backend requests: builds the address, has the signer sign the request, and turns the
	/// answer into a response, or a CloudHttpClientRequestException when it is not 2xx.
	/// </summary>
	public class CloudHttpClient
	{
		CloudConfiguration _configuration;
		ICloudSigner _signer;
		HttpClient _httpClient;

		public CloudHttpClient(CloudConfiguration configuration, ICloudSigner signer, HttpClient httpClient)
		{
			_configuration = configuration;
			_signer = signer;
			_httpClient = httpClient;
		}

		public async Task<TResponse> ExecuteRequestAsync<TResponse>(CloudHttpClientRequest request) where TResponse : CloudHttpClientResponse, new()
		{
			// A paging link keeps its own address; the signer needs the address before signing.
			if (request.RequestUri == null)
			{
				request.RequestUri = BuildRequestUri(request);
			}

			await _signer.SignRequestAsync(request);

			using (var message = new HttpRequestMessage(request.HttpMethod, request.RequestUri))
			{
				if (request.Content != null)
				{
					message.Content = new ByteArrayContent(request.Content);
				}
				foreach (var header in request.Headers)
				{
					// Content-Type is refused by the message headers and belongs to the body.
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}

				using (var httpResponse = await _httpClient.SendAsync(message))
				{
					if (!httpResponse.IsSuccessStatusCode)
					{
						throw new CloudHttpClientRequestException(httpResponse.StatusCode, httpResponse.ReasonPhrase);
					}

					var response = new TResponse();
					await response.ConsumeResponseAsync(httpResponse);
					return response;
				}
			}
		}

		/// <summary>
		/// ApiEndpoint/ApiVersion + Path with each path parameter escaped into its {n} slot, plus
		/// the escaped query string.
		/// </summary>
		Uri BuildRequestUri(CloudHttpClientRequest request)
		{
			var path = request.Path;
			if (request.PathParameters != null)
			{
				path = string.Format(CultureInfo.InvariantCulture, path, request.PathParameters.Select(parameter => (object)Uri.EscapeDataString(parameter)).ToArray());
			}

			var address = new StringBuilder(_configuration.ApiEndpoint.ToString().TrimEnd('/'))
				.Append('/').Append(_configuration.ApiVersion).Append(path);
			if (request.QueryStringParameters != null && request.QueryStringParameters.Count > 0)
			{
				address.Append('?').Append(string.Join("&", request.QueryStringParameters.Select(parameter => Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value))));
			}
			return new Uri(address.ToString());
		}
	}
}
