using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// An account with this e-mail already exists.
	/// </summary>
	public class UserExistsException : Exception
	{
	}
}
