// Stands in for Amazon.CognitoIdentityProvider.Model.ResendConfirmationCodeRequest and its response.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class ResendConfirmationCodeRequest
	{
		public string ClientId { get; set; }

		public string SecretHash { get; set; }

		public string Username { get; set; }
	}

	public class ResendConfirmationCodeResponse
	{
	}
}
