// Stands in for Android.Content.Context: the app's access to its package and its preference files.
//
// The app context: Android.App.Application.Context is the one Application object of the process,
// made on first use, as Android makes it before any activity. Activities derive from this class and
// read the same manifest and preference files, so no activity has to hand a context over.
using Android.Content.PM;

namespace Android.Content
{
	public abstract class Context
	{
		/// <summary>
		/// The package attribute of the app's AndroidManifest.xml.
		/// </summary>
		public string PackageName => AndroidManifest.Load().PackageName;

		public PackageManager PackageManager => new PackageManager();

		/// <summary>
		/// The preferences kept in the file of this name; every mode keeps them private to the app.
		/// </summary>
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return new SharedPreferences(name);
		}
	}
}
