/*
 * Persists credential strings in a private Android shared-preferences file opened once at
 * construction, supplying the storage hooks of the abstract credential store. Each write or
 * removal opens an editor and commits synchronously, returning the commit result. Lookups check
 * presence first, so a missing key gives null and false.
 */
using System.Linq;

using Android.Content;

using Rallania.Cloud.Auth;

namespace Rallania.Cloud.Auth
{
	public class SharedPreferencesCredentialStore : AbstractCredentialStore
	{
		private readonly ISharedPreferences _preferences;

		public SharedPreferencesCredentialStore(Context context, string preferencesFileName)
		{
			_preferences = context.GetSharedPreferences(preferencesFileName, FileCreationMode.Private);
		}

		protected override bool Store(string key, string value)
		{
			using (var editor = _preferences.Edit())
			{
				editor.PutString(key, value);
				return editor.Commit();
			}
		}

		protected override bool Retrieve(string key, out string outValue)
		{
			if (Contains(key))
			{
				outValue = _preferences.GetString(key, string.Empty);
				return true;
			}

			outValue = null;
			return false;
		}

		protected override bool Delete(string key)
		{
			if (!Contains(key))
			{
				return true;
			}

			using (var editor = _preferences.Edit())
			{
				editor.Remove(key);
				return editor.Commit();
			}
		}

		protected override bool DeleteEntriesMatchingQuery(string query)
		{
			var success = true;

			foreach (var entry in _preferences.All)
			{
				// A null query matches every key; otherwise keys are matched by invariant-culture
				// prefix.
				if (query == null || entry.Key.StartsWith(query, System.StringComparison.InvariantCulture))
				{
					// The &= keeps a failure sticky while still attempting the remaining
					// deletions.
					success &= Delete(entry.Key);
				}
			}

			return success;
		}

		protected override bool Contains(string key)
		{
			return _preferences.Contains(key);
		}
	}
}
