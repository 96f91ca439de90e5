// Stands in for Android.Content.PM.ApplicationInfo: the manifest's <application> element.
namespace Android.Content.PM
{
	public class ApplicationInfo
	{
		readonly string _label;
		readonly string _packageName;

		internal ApplicationInfo(AndroidManifest manifest)
		{
			_label = manifest.Label;
			_packageName = manifest.PackageName;
		}

		/// <summary>
		/// The application's label; Android shows the package name when there is none.
		/// </summary>
		public string LoadLabel(PackageManager pm)
		{
			return _label ?? _packageName;
		}
	}
}
