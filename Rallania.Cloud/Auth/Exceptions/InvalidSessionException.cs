using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The saved or current session was refused; the user has to log in again.
	/// </summary>
	public class InvalidSessionException : Exception
	{
	}
}
