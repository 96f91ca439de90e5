using System;
using System.Collections.Generic;
using System.Net.Http;
using Rallania.Cloud.Auth.Signing;

namespace Rallania.Cloud.Net
{
	/// <summary>
	/// A backend request: either a Path with {n} slots filled from PathParameters, below the
	/// configured endpoint and version, or an absolute RequestUri such as a paging link.
	/// Requests are signed Federated unless SigningType says otherwise.
	/// </summary>
	public abstract class CloudHttpClientRequest : IRequest
	{
		protected CloudHttpClientRequest()
		{
			Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			SigningType = RequestSigningType.Federated;
		}

		protected CloudHttpClientRequest(Uri requestUri) : this()
		{
			RequestUri = requestUri;
		}

		public HttpMethod HttpMethod { get; set; }

		public string Path { get; set; }

		public IList<string> PathParameters { get; set; }

		public IDictionary<string, string> QueryStringParameters { get; set; }

		public RequestSigningType SigningType { get; set; }

		public IDictionary<string, string> Headers { get; }

		/// <summary>
		/// Set by the constructor for a paging link, or by CloudHttpClient from Path when sent.
		/// </summary>
		public Uri RequestUri { get; set; }

		public byte[] Content { get; protected set; }
	}
}
