// Stands in for Amazon.CognitoIdentityProvider.Model.ChangePasswordRequest and its response.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class ChangePasswordRequest
	{
		public string AccessToken { get; set; }

		public string PreviousPassword { get; set; }

		public string ProposedPassword { get; set; }
	}

	public class ChangePasswordResponse
	{
	}
}
