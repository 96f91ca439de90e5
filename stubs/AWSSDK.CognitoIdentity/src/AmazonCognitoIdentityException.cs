// Stands in for Amazon.CognitoIdentity.AmazonCognitoIdentityException: the base of the identity pool's errors.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
	public class AmazonCognitoIdentityException : AmazonServiceException
	{
		public AmazonCognitoIdentityException(string message) : base(message)
		{
		}
	}
}
