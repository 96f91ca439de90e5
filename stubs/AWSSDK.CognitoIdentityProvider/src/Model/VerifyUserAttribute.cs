// Stands in for Amazon.CognitoIdentityProvider.Model.VerifyUserAttributeRequest and its response.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class VerifyUserAttributeRequest
	{
		public string AccessToken { get; set; }

		public string AttributeName { get; set; }

		public string Code { get; set; }
	}

	public class VerifyUserAttributeResponse
	{
	}
}
