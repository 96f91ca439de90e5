// Stands in for Android.Content.ISharedPreferences: one named file of key/value preferences.
using System.Collections.Generic;

namespace Android.Content
{
	public interface ISharedPreferences
	{
		/// <summary>
		/// A copy of every entry: changing it, or the file, does not change the other.
		/// </summary>
		IDictionary<string, object> All { get; }

		bool Contains(string key);

		string GetString(string key, string defValue);

		ISharedPreferencesEditor Edit();
	}
}
