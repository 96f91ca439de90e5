using Rallania.Cloud.Auth.Providers.RallaniaCloud;

namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// Keeps what must survive a restart: the device id, the federated identity id and the
	/// logged-in user's session.
	/// </summary>
	public interface ICredentialStore
	{
		bool RetrieveCurrentDeviceId(out string deviceId);

		bool StoreCurrentDeviceId(string deviceId);

		bool RetrieveIdentityId(string identityPoolId, out string identityId);

		bool StoreIdentityId(string identityPoolId, string identityId);

		bool ClearIdentityId(string identityPoolId);

		bool RetrieveUserSession(string userPoolId, out string username, out RallaniaCloudUserSession session);

		bool StoreUserSession(string userPoolId, string username, RallaniaCloudUserSession session);

		bool ClearUserSession(string userPoolId);
	}
}
