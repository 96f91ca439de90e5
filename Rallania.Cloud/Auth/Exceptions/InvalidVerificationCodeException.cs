using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The confirmation or verification code does not match.
	/// </summary>
	public class InvalidVerificationCodeException : Exception
	{
	}
}
