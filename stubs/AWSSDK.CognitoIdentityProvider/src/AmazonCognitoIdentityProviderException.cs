// Stands in for Amazon.CognitoIdentityProvider.AmazonCognitoIdentityProviderException: the base of the user pool's errors.
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider
{
	public class AmazonCognitoIdentityProviderException : AmazonServiceException
	{
		public AmazonCognitoIdentityProviderException(string message) : base(message)
		{
		}
	}
}
