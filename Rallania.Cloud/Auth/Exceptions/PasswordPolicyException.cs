using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// The proposed password does not meet the pool's password policy.
	/// </summary>
	public class PasswordPolicyException : Exception
	{
	}
}
