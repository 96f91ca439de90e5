// Stands in for Amazon.CognitoIdentity.Model.GetCredentialsForIdentityRequest, its response and Credentials.
using System;
using System.Collections.Generic;

namespace Amazon.CognitoIdentity.Model
{
	public class GetCredentialsForIdentityRequest
	{
		public string IdentityId { get; set; }

		public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
	}

	public class GetCredentialsForIdentityResponse
	{
		public Credentials Credentials { get; set; }

		public string IdentityId { get; set; }
	}

	public class Credentials
	{
		public string AccessKeyId { get; set; }

		public DateTime Expiration { get; set; }

		public string SecretKey { get; set; }

		public string SessionToken { get; set; }
	}
}
