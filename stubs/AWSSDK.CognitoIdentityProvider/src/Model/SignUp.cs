// Stands in for Amazon.CognitoIdentityProvider.Model.SignUpRequest and SignUpResponse.
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider.Model
{
	public class SignUpRequest
	{
		public string ClientId { get; set; }

		public string Password { get; set; }

		public string SecretHash { get; set; }

		public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();

		public string Username { get; set; }

		public List<AttributeType> ValidationData { get; set; } = new List<AttributeType>();
	}

	/// <summary>
	/// The SDK's response also carries CodeDeliveryDetails, and this one does not.
	/// </summary>
	public class SignUpResponse
	{
		public bool UserConfirmed { get; set; }

		public string UserSub { get; set; }
	}
}
