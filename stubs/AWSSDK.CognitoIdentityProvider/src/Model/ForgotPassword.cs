// Stands in for Amazon.CognitoIdentityProvider.Model.ForgotPasswordRequest and its response.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class ForgotPasswordRequest
	{
		public string ClientId { get; set; }

		public string SecretHash { get; set; }

		public string Username { get; set; }
	}

	public class ForgotPasswordResponse
	{
	}
}
