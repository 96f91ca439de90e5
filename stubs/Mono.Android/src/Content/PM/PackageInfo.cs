// Stands in for Android.Content.PM.PackageInfo: an installed package's version and application.
namespace Android.Content.PM
{
	public class PackageInfo
	{
		internal PackageInfo(AndroidManifest manifest)
		{
			VersionCode = manifest.VersionCode;
			VersionName = manifest.VersionName;
			ApplicationInfo = new ApplicationInfo(manifest);
		}

		public int VersionCode { get; }

		public string VersionName { get; }

		public ApplicationInfo ApplicationInfo { get; }
	}
}
