using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The confirmation or verification code has expired; a new one must be requested.
	/// </summary>
	public class ExpiredVerificationCodeException : Exception
	{
	}
}
