// Stands in for the installed package's manifest: the head's AndroidManifest.xml beside the app.
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
	sealed class AndroidManifest
	{
		static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

		public string PackageName { get; private set; }

		public int VersionCode { get; private set; }

		public string VersionName { get; private set; }

		public string Label { get; private set; }

		/// <summary>
		/// Reads AppContext.BaseDirectory/AndroidManifest.xml at each call.
		/// </summary>
		public static AndroidManifest Load()
		{
			var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
			var versionCode = (string)manifest.Attribute(Android + "versionCode");
			// Attribute values are kept as written, so a resource reference given as the label or
			// version name comes back unresolved, unlike Android, which resolves it.
			return new AndroidManifest
			{
				PackageName = (string)manifest.Attribute("package"),
				VersionCode = versionCode == null ? 0 : int.Parse(versionCode, CultureInfo.InvariantCulture),
				VersionName = (string)manifest.Attribute(Android + "versionName"),
				Label = (string)manifest.Element("application")?.Attribute(Android + "label"),
			};
		}
	}
}
