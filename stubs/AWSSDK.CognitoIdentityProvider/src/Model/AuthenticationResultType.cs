// Stands in for Amazon.CognitoIdentityProvider.Model.AuthenticationResultType: the tokens a sign-in hands out.
namespace Amazon.CognitoIdentityProvider.Model
{
	public class AuthenticationResultType
	{
		public string AccessToken { get; set; }

		public int ExpiresIn { get; set; }

		public string IdToken { get; set; }

		public string RefreshToken { get; set; }

		public string TokenType { get; set; }
	}
}
