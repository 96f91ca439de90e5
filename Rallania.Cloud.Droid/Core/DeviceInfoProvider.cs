/*
 * Supplies application details from ManifestInfo (version code as text, package name, display
 * name), the default Java time-zone ID and a fixed platform label.
 */
using Android.Content.PM;
using Rallania.Cloud.Core;
using Java.Util;

namespace Rallania.Cloud.Core
{
	public class DeviceInfoProvider : IDeviceInfoProvider
	{
		public DeviceInfoProvider()
		{
		}

		public string ApplicationBuildVersion => ManifestInfo.VersionCode.ToString();

		public string ApplicationIdentifier => ManifestInfo.PackageName;

		public string ApplicationName => ManifestInfo.DisplayName;

		public string DeviceTimeZone => TimeZone.Default.ID;

		public string DeviceType => "android";
	}
}
