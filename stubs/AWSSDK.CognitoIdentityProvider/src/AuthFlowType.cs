// Stands in for Amazon.CognitoIdentityProvider.AuthFlowType: the sign-in flows the app starts.
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
	public class AuthFlowType : ConstantClass
	{
		public static readonly AuthFlowType USER_SRP_AUTH = new AuthFlowType("USER_SRP_AUTH");
		public static readonly AuthFlowType REFRESH_TOKEN_AUTH = new AuthFlowType("REFRESH_TOKEN_AUTH");

		public AuthFlowType(string value) : base(value)
		{
		}
	}
}
