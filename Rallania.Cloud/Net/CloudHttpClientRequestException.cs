using System;
using System.Globalization;
using System.Net;

namespace Rallania.Cloud.Net
{
	/// <summary>
	/// The backend answered with a status outside 2xx.
	/// </summary>
	public class CloudHttpClientRequestException : Exception
	{
		public CloudHttpClientRequestException(HttpStatusCode statusCode, string reasonPhrase)
			: base(string.Format(CultureInfo.InvariantCulture, "{0} {1}", (int)statusCode, reasonPhrase))
		{
			StatusCode = statusCode;
		}

		public HttpStatusCode StatusCode { get; }
	}
}
