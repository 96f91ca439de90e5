// Stands in for Android.Content.PM.PackageManager: what the system knows of the installed app.
using System;

namespace Android.Content.PM
{
	public class PackageManager
	{
		internal PackageManager()
		{
		}

		/// <summary>
		/// The app's own package, from its manifest; any other name is not installed here.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var manifest = AndroidManifest.Load();
			if (packageName != manifest.PackageName)
			{
				throw new NameNotFoundException(packageName);
			}
			return new PackageInfo(manifest);
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}
	}
}
