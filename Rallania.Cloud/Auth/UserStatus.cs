/*
 * A user's status; Unknown is listed first, so it is the default value.
 */
namespace Rallania.Cloud.Auth
{
	public enum UserStatus
	{
		Unknown,
		Unconfirmed,
		Confirmed,
	}
}
