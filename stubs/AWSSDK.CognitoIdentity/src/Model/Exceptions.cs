// Stands in for the Cognito identity pool service errors of Amazon.CognitoIdentity.Model.
namespace Amazon.CognitoIdentity.Model
{
	public class NotAuthorizedException : AmazonCognitoIdentityException
	{
		public NotAuthorizedException(string message) : base(message) { }
	}

	public class ResourceNotFoundException : AmazonCognitoIdentityException
	{
		public ResourceNotFoundException(string message) : base(message) { }
	}
}
