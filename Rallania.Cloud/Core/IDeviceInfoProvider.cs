/*
 * Read-only strings about the running application and the device, gathered behind one interface.
 */
namespace Rallania.Cloud.Core
{
	public interface IDeviceInfoProvider
	{
		string ApplicationBuildVersion { get; }

		string ApplicationIdentifier { get; }

		string ApplicationName { get; }

		string DeviceTimeZone { get; }

		string DeviceType { get; }
	}
}
