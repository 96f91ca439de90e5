using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Rallania.Cloud.Auth.Signing
{
	/// <summary>
	/// A request as a signer sees it: signers add to Headers and read the rest.
	/// </summary>
	public interface IRequest
	{
		IDictionary<string, string> Headers { get; }

		RequestSigningType SigningType { get; }

		HttpMethod HttpMethod { get; }

		/// <summary>
		/// The absolute address, query included.
		/// </summary>
		Uri RequestUri { get; }

		/// <summary>
		/// The body, or null when there is none.
		/// </summary>
		byte[] Content { get; }
	}
}
