using System.Threading.Tasks;
using Rallania.Cloud.Auth.Signing;

namespace Rallania.Cloud.Auth
{
	/// <summary>
	/// Adds to a request the headers the backend needs to know the device and the user.
	/// </summary>
	public interface ICloudSigner
	{
		Task SignRequestAsync(IRequest request);
	}
}
