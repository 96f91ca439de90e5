using Android.App;
using Android.Content.PM;

namespace Rallania.Cloud.Core
{
	/// <summary>
	/// The app's identity as its manifest declares it, read through the package manager of the
	/// application context.
	/// </summary>
	public static class ManifestInfo
	{
		static PackageInfo PackageInfo
		{
			get
			{
				var context = Application.Context;
				return context.PackageManager.GetPackageInfo(context.PackageName, 0);
			}
		}

		public static int VersionCode => PackageInfo.VersionCode;

		public static string PackageName => Application.Context.PackageName;

		public static string DisplayName => PackageInfo.ApplicationInfo.LoadLabel(Application.Context.PackageManager);
	}
}
