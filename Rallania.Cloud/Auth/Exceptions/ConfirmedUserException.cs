using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The user is already confirmed.
	/// </summary>
	public class ConfirmedUserException : Exception
	{
	}
}
