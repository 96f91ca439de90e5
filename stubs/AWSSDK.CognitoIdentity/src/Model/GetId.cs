// Stands in for Amazon.CognitoIdentity.Model.GetIdRequest and GetIdResponse.
using System.Collections.Generic;

namespace Amazon.CognitoIdentity.Model
{
	public class GetIdRequest
	{
		public string IdentityPoolId { get; set; }

		public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
	}

	public class GetIdResponse
	{
		public string IdentityId { get; set; }
	}
}
