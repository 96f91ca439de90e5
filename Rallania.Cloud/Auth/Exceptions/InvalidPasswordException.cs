using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The current password given was wrong.
	/// </summary>
	public class InvalidPasswordException : Exception
	{
	}
}
