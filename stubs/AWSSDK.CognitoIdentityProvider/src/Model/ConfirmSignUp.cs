// Stands in for Amazon.CognitoIdentityProvider.Model.ConfirmSignUpRequest and its response.
namespace Amazon.CognitoIdentityProvider.Model
{
	/// <summary>
	/// The SDK's request also has ClientMetadata and AnalyticsMetadata, which this one lacks.
	/// </summary>
	public class ConfirmSignUpRequest
	{
		public string ClientId { get; set; }

		public string ConfirmationCode { get; set; }

		public bool ForceAliasCreation { get; set; }

		public string SecretHash { get; set; }

		public string Username { get; set; }
	}

	public class ConfirmSignUpResponse
	{
	}
}
