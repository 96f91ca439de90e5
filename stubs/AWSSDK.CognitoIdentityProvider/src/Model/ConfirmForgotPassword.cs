// Stands in for Amazon.CognitoIdentityProvider.Model.ConfirmForgotPasswordRequest and its response.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class ConfirmForgotPasswordRequest
	{
		public string ClientId { get; set; }

		public string ConfirmationCode { get; set; }

		public string Password { get; set; }

		public string SecretHash { get; set; }

		public string Username { get; set; }
	}

	/// <summary>
	/// Unlike the SDK's responses, this one has no base class, so it carries no HttpStatusCode or
	/// ResponseMetadata.
	/// </summary>
	public class ConfirmForgotPasswordResponse
	{
	}
}
