using System;

namespace Rallania.Cloud.Auth.Exceptions
{
	/// <summary>
	/// Too many attempts; try again later.
	/// </summary>
	public class LimitExceededException : Exception
	{
	}
}
