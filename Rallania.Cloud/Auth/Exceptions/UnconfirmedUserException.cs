using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The user has signed up but not confirmed the account yet.
	/// </summary>
	public class UnconfirmedUserException : Exception
	{
	}
}
