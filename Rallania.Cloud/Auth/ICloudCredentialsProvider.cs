using System.Threading.Tasks;

namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// Supplies the federated credentials of the current session.
	/// </summary>
	public interface ICloudCredentialsProvider
	{
		Task<CloudCredentials> GetUserSessionCredentialsAsync();
	}
}
