// Part of the Cognito identity pool stand-in: identity ids kept in identities.json in the data folder, temporary keys for a valid user pool login (or a guest).
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CognitoIdentity.Model;
using Amazon.CognitoIdentityProvider.Internal;

namespace Amazon.CognitoIdentity.Internal
{
	internal class IdentityPool
	{
		readonly UserPool _userPool = new UserPool();

		readonly JsonFile<Identities> _identities;

		public IdentityPool()
		{
			_identities = new JsonFile<Identities>(_userPool.Settings.DataFolder, "identities.json");
		}

		public GetIdResponse GetId(GetIdRequest request)
		{
			if (request.IdentityPoolId != _userPool.Settings.IdentityPoolId)
			{
				throw new ResourceNotFoundException("IdentityPool '" + request.IdentityPoolId + "' not found.");
			}
			var sub = LoggedInSub(request.Logins);
			return _identities.Change(identities =>
			{
				// A login always maps to the identity of its user; a guest gets a new one.
				var id = sub == null ? null : identities.Subs.Where(i => i.Value == sub).Select(i => i.Key).FirstOrDefault();
				if (id == null)
				{
					id = _userPool.Settings.Region + ":" + Guid.NewGuid();
					identities.Subs[id] = sub;
				}
				return new GetIdResponse { IdentityId = id };
			});
		}

		public GetCredentialsForIdentityResponse GetCredentialsForIdentity(GetCredentialsForIdentityRequest request)
		{
			var sub = LoggedInSub(request.Logins);
			return _identities.Change(identities =>
			{
				string owner;
				if (request.IdentityId == null || !identities.Subs.TryGetValue(request.IdentityId, out owner))
				{
					throw new ResourceNotFoundException("Identity '" + request.IdentityId + "' not found.");
				}
				if (owner != sub)
				{
					throw new NotAuthorizedException("Logins don't match. Please include at least one valid login for this identity or identity pool.");
				}
				var credentials = new Credentials
				{
					AccessKeyId = "ASIA" + string.Concat(Crypto.RandomBytes(8).Select(b => b.ToString("X2"))),
					SecretKey = Convert.ToBase64String(Crypto.RandomBytes(30)),
					SessionToken = Convert.ToBase64String(Crypto.RandomBytes(96)),
					Expiration = DateTime.UtcNow.AddHours(1),
				};
				return new GetCredentialsForIdentityResponse { IdentityId = request.IdentityId, Credentials = credentials };
			});
		}

		// The user behind the logins (null for a guest); a login from another provider, a forged or expired token is refused.
		string LoggedInSub(Dictionary<string, string> logins)
		{
			if (logins == null || logins.Count == 0)
			{
				return null;
			}
			if (logins.Count > 1 || !logins.ContainsKey(_userPool.Settings.ProviderName))
			{
				throw new NotAuthorizedException("Invalid login token. Issuer doesn't match providerName");
			}
			var claims = _userPool.ReadIdToken(logins[_userPool.Settings.ProviderName]);
			if (claims == null)
			{
				throw new NotAuthorizedException("Invalid login token. Token is expired or not valid.");
			}
			return (string)claims["sub"];
		}

		class Identities
		{
			// Identity id to the user's sub, null for a guest identity.
			public Dictionary<string, string> Subs { get; set; } = new Dictionary<string, string>();
		}
	}
}
