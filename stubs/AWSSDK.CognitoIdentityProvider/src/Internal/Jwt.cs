// Part of the Cognito user pool stand-in: JSON web tokens signed with HS256 under the pool's own key.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentityProvider.Internal
{
	internal static class Jwt
	{
		const string Header = "{\"alg\":\"HS256\",\"typ\":\"JWT\"}";

		public static string Write(JObject claims, byte[] key)
		{
			var content = Crypto.Base64Url(Encoding.UTF8.GetBytes(Header)) + "." +
				Crypto.Base64Url(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
			return content + "." + Crypto.Base64Url(Crypto.Hmac(key, Encoding.UTF8.GetBytes(content)));
		}

		// The claims of a token this pool signed; null for anything else. Expiry is the caller's check.
		public static JObject Read(string token, byte[] key)
		{
			var parts = (token ?? string.Empty).Split('.');
			if (parts.Length != 3)
			{
				return null;
			}
			try
			{
				var signature = Crypto.Hmac(key, Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
				if (!Crypto.SameBytes(signature, Crypto.FromBase64Url(parts[2])))
				{
					return null;
				}
				return JObject.Parse(Encoding.UTF8.GetString(Crypto.FromBase64Url(parts[1])));
			}
			catch (System.FormatException)
			{
				return null;
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}
