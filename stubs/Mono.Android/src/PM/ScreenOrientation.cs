// Stands in for Android.Content.PM.ScreenOrientation: the manifest's screenOrientation values.
namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}
}
