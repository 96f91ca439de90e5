// Stands in for Android's shared preferences file: <name>.xml in the folder ANDROID_DATA_DIR names
// (default ./.data/android), in Android's <map><string name="..."> form, read at every access so
// every instance on the same name sees the others' commits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	sealed class SharedPreferences : ISharedPreferences
	{
		static readonly object Gate = new object();

		readonly string _path;

		internal SharedPreferences(string name)
		{
			var folder = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
			_path = Path.Combine(string.IsNullOrEmpty(folder) ? Path.Combine(".data", "android") : folder, name + ".xml");
		}

		public IDictionary<string, object> All => Read().ToDictionary(entry => entry.Key, entry => (object)entry.Value);

		public bool Contains(string key) => Read().ContainsKey(key);

		public string GetString(string key, string defValue) => Read().TryGetValue(key, out var value) ? value : defValue;

		public ISharedPreferencesEditor Edit() => new Editor(this);

		Dictionary<string, string> Read()
		{
			lock (Gate)
			{
				if (!File.Exists(_path))
				{
					return new Dictionary<string, string>();
				}
				return XDocument.Load(_path).Root.Elements("string")
					.ToDictionary(element => (string)element.Attribute("name"), element => element.Value);
			}
		}

		/// <summary>
		/// Applies the changes (a null value removes the key) and replaces the file in one move.
		/// </summary>
		bool Write(IDictionary<string, string> changes)
		{
			lock (Gate)
			{
				var entries = Read();
				foreach (var change in changes)
				{
					if (change.Value == null)
					{
						entries.Remove(change.Key);
					}
					else
					{
						entries[change.Key] = change.Value;
					}
				}
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
				var temporary = _path + ".tmp";
				new XDocument(new XElement("map", entries.Select(entry => new XElement("string", new XAttribute("name", entry.Key), entry.Value)))).Save(temporary);
				File.Move(temporary, _path, true);
				return true;
			}
		}

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences _preferences;
			readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

			internal Editor(SharedPreferences preferences)
			{
				_preferences = preferences;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Remove(string key)
			{
				_changes[key] = null;
				return this;
			}

			public bool Commit()
			{
				var committed = _preferences.Write(_changes);
				_changes.Clear();
				return committed;
			}

			public void Dispose()
			{
			}
		}
	}
}
