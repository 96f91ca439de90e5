// Stands in for Android.Content.PM.PackageInfoFlags: what GetPackageInfo adds; no caller asks for more than the basics (0).
namespace Android.Content.PM
{
	[System.Flags]
	public enum PackageInfoFlags
	{
	}
}
