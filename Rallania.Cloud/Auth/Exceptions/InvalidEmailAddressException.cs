using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The e-mail address was not accepted.
	/// </summary>
	public class InvalidEmailAddressException : Exception
	{
	}
}
