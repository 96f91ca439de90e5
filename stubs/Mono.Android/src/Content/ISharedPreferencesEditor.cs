// Stands in for Android.Content.ISharedPreferencesEditor: changes to preferences, written on Commit.
using System;

namespace Android.Content
{
	public interface ISharedPreferencesEditor : IDisposable
	{
		ISharedPreferencesEditor PutString(string key, string value);

		ISharedPreferencesEditor Remove(string key);

		bool Commit();
	}
}
