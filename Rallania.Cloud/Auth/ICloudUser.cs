namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// A user of the cloud's user pool, as the app sees it.
	/// </summary>
	public interface ICloudUser
	{
		string Username { get; }

		string Email { get; }

		bool EmailVerified { get; }

		UserStatus Status { get; }
	}
}
