using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;

namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// Federated AWS credentials from the Cognito identity pool, for a guest or for the logins
	/// added. The identity id is kept in <see cref="CredentialStore"/>, when there is one; the
	/// temporary keys only in memory, until five minutes before they expire.
	/// </summary>
	public class CloudCredentials
	{
		readonly string _identityPoolId;
		readonly AmazonCognitoIdentityClient _client;
		readonly Dictionary<string, string> _logins = new Dictionary<string, string>();
		ImmutableCredentials _credentials;
		DateTime _expiration;

		public CloudCredentials(string identityPoolId, RegionEndpoint region)
		{
			_identityPoolId = identityPoolId;
			_client = new AmazonCognitoIdentityClient(new AnonymousAWSCredentials(), region);
		}

		public ICredentialStore CredentialStore { get; set; }

		/// <summary>
		/// Forgets the logins, the keys and the stored identity id.
		/// </summary>
		public void Clear()
		{
			_logins.Clear();
			_credentials = null;
			CredentialStore?.ClearIdentityId(_identityPoolId);
		}

		public void AddLogin(string providerName, string token)
		{
			_logins[providerName] = token;
			_credentials = null;
		}

		public async Task<ImmutableCredentials> GetCredentialsAsync()
		{
			if (_credentials != null && DateTime.UtcNow.AddMinutes(5) < _expiration)
			{
				return _credentials;
			}

			string identityId;
			if (CredentialStore == null || !CredentialStore.RetrieveIdentityId(_identityPoolId, out identityId))
			{
				var idResponse = await _client.GetIdAsync(new GetIdRequest
				{
					IdentityPoolId = _identityPoolId,
					Logins = new Dictionary<string, string>(_logins),
				});
				identityId = idResponse.IdentityId;
				CredentialStore?.StoreIdentityId(_identityPoolId, identityId);
			}

			var response = await _client.GetCredentialsForIdentityAsync(new GetCredentialsForIdentityRequest
			{
				IdentityId = identityId,
				Logins = new Dictionary<string, string>(_logins),
			});
			var credentials = response.Credentials;
			_credentials = new ImmutableCredentials(credentials.AccessKeyId, credentials.SecretKey, credentials.SessionToken);
			_expiration = credentials.Expiration;
			return _credentials;
		}
	}
}
