using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The user must reset the password before logging in.
	/// </summary>
	public class PasswordResetRequiredException : Exception
	{
	}
}
