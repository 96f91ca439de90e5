// Part of the Cognito stand-ins: a JSON file in the data folder, read and written whole under one lock per change.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Amazon.CognitoIdentityProvider.Internal
{
	internal class JsonFile<T> where T : new()
	{
		static readonly object Gate = new object();

		readonly string _path;

		public JsonFile(string folder, string name)
		{
			_path = Path.Combine(folder, name);
		}

		// A change that throws is not written, so a refused call leaves the file as it was.
		public TResult Change<TResult>(Func<T, TResult> change)
		{
			lock (Gate)
			{
				var data = File.Exists(_path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) : new T();
				var result = change(data);
				var temp = _path + ".tmp";
				File.WriteAllText(temp, JsonConvert.SerializeObject(data, Formatting.Indented));
				if (File.Exists(_path))
				{
					File.Replace(temp, _path, null);
				}
				else
				{
					File.Move(temp, _path);
				}
				return result;
			}
		}
	}
}
