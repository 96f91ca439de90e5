using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The user name or password is wrong (deliberately not saying which).
	/// </summary>
	public class InvalidUsernamePasswordException : Exception
	{
	}
}
