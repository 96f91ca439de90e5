// Stands in for the Cognito user pool service errors of Amazon.CognitoIdentityProvider.Model.
namespace Amazon.CognitoIdentityProvider.Model
{
	/// <summary>
	/// Each error here takes only a message. The SDK's errors also take an inner exception, error
	/// type, error code, request id and HTTP status, and these constructors pass none of them.
	/// </summary>
	public class AliasExistsException : AmazonCognitoIdentityProviderException
	{
		public AliasExistsException(string message) : base(message) { }
	}

	public class CodeMismatchException : AmazonCognitoIdentityProviderException
	{
		public CodeMismatchException(string message) : base(message) { }
	}

	public class ExpiredCodeException : AmazonCognitoIdentityProviderException
	{
		public ExpiredCodeException(string message) : base(message) { }
	}

	public class InternalErrorException : AmazonCognitoIdentityProviderException
	{
		public InternalErrorException(string message) : base(message) { }
	}

	public class InvalidParameterException : AmazonCognitoIdentityProviderException
	{
		public InvalidParameterException(string message) : base(message) { }
	}

	public class InvalidPasswordException : AmazonCognitoIdentityProviderException
	{
		public InvalidPasswordException(string message) : base(message) { }
	}

	public class LimitExceededException : AmazonCognitoIdentityProviderException
	{
		public LimitExceededException(string message) : base(message) { }
	}

	public class NotAuthorizedException : AmazonCognitoIdentityProviderException
	{
		public NotAuthorizedException(string message) : base(message) { }
	}

	public class PasswordResetRequiredException : AmazonCognitoIdentityProviderException
	{
		public PasswordResetRequiredException(string message) : base(message) { }
	}

	public class ResourceNotFoundException : AmazonCognitoIdentityProviderException
	{
		public ResourceNotFoundException(string message) : base(message) { }
	}

	public class UsernameExistsException : AmazonCognitoIdentityProviderException
	{
		public UsernameExistsException(string message) : base(message) { }
	}

	public class UserNotConfirmedException : AmazonCognitoIdentityProviderException
	{
		public UserNotConfirmedException(string message) : base(message) { }
	}

	public class UserNotFoundException : AmazonCognitoIdentityProviderException
	{
		public UserNotFoundException(string message) : base(message) { }
	}
}
