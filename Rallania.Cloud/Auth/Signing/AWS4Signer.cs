/*
 * Signs a request in place with AWS Signature Version 4. It adds the date and host headers, builds
 * a canonical request from the method, path, query, headers and body hash, and signs the hash of
 * that text with a key derived from the secret, date, region and service. The Headers dictionary
 * is both read and written here, so a header added after Sign is not covered by the signature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Amazon.Runtime;
using Amazon.Runtime.Internal.Util;
using Amazon.Util;
using Rallania.Cloud.Core;

namespace Rallania.Cloud.Auth.Signing
{
	/// <summary>
	/// AWS Signature Version 4 over every header the request carries when it is signed: adds
	/// X-Amz-Date and Host when missing, then Authorization.
	/// </summary>
	public class AWS4Signer
	{
		const string Scheme = "AWS4-HMAC-SHA256";
		const string Terminator = "aws4_request";
		const string DateHeader = "X-Amz-Date";
		const string HostHeader = "Host";
		const string AuthorizationHeader = "Authorization";

		public void Sign(IRequest request, CloudClientConfig clientConfig, RequestMetrics metrics, string awsAccessKeyId, string awsSecretAccessKey)
		{
			var uri = request.RequestUri;

			// A request that already carries its date is signed at that time (as in the AWS test
			// suite); otherwise it is signed now.
			string amzDate;
			if (!request.Headers.TryGetValue(DateHeader, out amzDate))
			{
				amzDate = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
				request.Headers[DateHeader] = amzDate;
			}
			if (!request.Headers.ContainsKey(HostHeader))
			{
				// Authority includes the port when it is not the scheme's default, as the Host
				// header requires.
				request.Headers[HostHeader] = uri.Authority;
			}

			// Names differing only in case merge into one lower-case entry. Each value is trimmed,
			// its runs of whitespace become one space, and the values are joined by commas. For
			// example, "Foo: a  b" and "foo: c" give foo:a b,c.
			var headers = request.Headers
				.GroupBy(header => header.Key.ToLowerInvariant())
				.OrderBy(group => group.Key, StringComparer.Ordinal)
				.Select(group => new KeyValuePair<string, string>(group.Key, string.Join(",", group.Select(header => Regex.Replace(header.Value.Trim(), @"\s+", " ")))))
				.ToList();
			var signedHeaders = string.Join(";", headers.Select(header => header.Key));

			var canonicalRequest = new StringBuilder()
				.Append(request.HttpMethod.Method).Append('\n')
				.Append(CanonicalPath(uri)).Append('\n')
				.Append(CanonicalQuery(uri)).Append('\n');
			foreach (var header in headers)
			{
				canonicalRequest.Append(header.Key).Append(':').Append(header.Value).Append('\n');
			}
			// Each header line already ends in \n, so this \n leaves the blank line between the
			// header block and the signed-header list.
			canonicalRequest.Append('\n')
				.Append(signedHeaders).Append('\n')
				.Append(Hash(request.Content ?? new byte[0]));

			var date = amzDate.Substring(0, 8);
			var scope = string.Join("/", date, clientConfig.RegionEndpoint.SystemName, clientConfig.AuthenticationServiceName, Terminator);
			var stringToSign = string.Join("\n", Scheme, amzDate, scope, Hash(Encoding.UTF8.GetBytes(canonicalRequest.ToString())));

			// The key is chained through HMACs of date, region, service and aws4_request in that
			// order; another order gives a different key.
			var key = Encoding.UTF8.GetBytes("AWS4" + awsSecretAccessKey);
			foreach (var part in new[] { date, clientConfig.RegionEndpoint.SystemName, clientConfig.AuthenticationServiceName, Terminator })
			{
				key = Hmac(key, part);
			}
			var signature = AWSSDKUtils.ToHex(Hmac(key, stringToSign), true);

			request.Headers[AuthorizationHeader] = string.Format(CultureInfo.InvariantCulture,
				"{0} Credential={1}/{2}, SignedHeaders={3}, Signature={4}",
				Scheme, awsAccessKeyId, scope, signedHeaders, signature);
		}

		static string CanonicalPath(Uri uri)
		{
			// Decoding, then encoding again, makes "a b" and "a%20b" both come out as a%20b, while
			// the slashes between segments stay as they are.
			return string.Join("/", uri.AbsolutePath.Split('/').Select(segment => Uri.EscapeDataString(Uri.UnescapeDataString(segment))));
		}

		static string CanonicalQuery(Uri uri)
		{
			var query = uri.Query.TrimStart('?');
			// Empty pairs from "&&" are dropped and a name without "=" gets an empty value, so
			// "b=2&a" becomes "a=&b=2".
			return string.Join("&", query.Split('&')
				.Where(pair => pair.Length > 0)
				.Select(pair =>
				{
					var separator = pair.IndexOf('=');
					var name = separator < 0 ? pair : pair.Substring(0, separator);
					var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
					return new KeyValuePair<string, string>(Uri.EscapeDataString(Uri.UnescapeDataString(name)), Uri.EscapeDataString(Uri.UnescapeDataString(value)));
				})
				.OrderBy(pair => pair.Key, StringComparer.Ordinal)
				.ThenBy(pair => pair.Value, StringComparer.Ordinal)
				.Select(pair => pair.Key + "=" + pair.Value));
		}

		static string Hash(byte[] data)
		{
			// SHA-256 in lower-case hex, the form used both for the body hash and for the hash of
			// the canonical request.
			return AWSSDKUtils.ToHex(CryptoUtilFactory.CryptoInstance.ComputeSHA256Hash(data), true);
		}

		static byte[] Hmac(byte[] key, string data)
		{
			return CryptoUtilFactory.CryptoInstance.HMACSignBinary(Encoding.UTF8.GetBytes(data), key, SigningAlgorithm.HmacSHA256);
		}
	}
}
