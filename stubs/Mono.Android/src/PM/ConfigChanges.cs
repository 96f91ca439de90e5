// Stands in for Android.Content.PM.ConfigChanges: the manifest's configChanges flags.
using System;

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}
}
