using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// No such user, or no user to act on.
	/// </summary>
	public class InvalidUserException : Exception
	{
	}
}
