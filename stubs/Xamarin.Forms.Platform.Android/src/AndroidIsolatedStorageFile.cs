// Stands in for Xamarin.Forms' Android isolated storage: the app's own store, where downloaded images are cached.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class AndroidIsolatedStorageFile : IIsolatedStorageFile
	{
		// Opened on first use, so a store nobody writes to is never made.
		readonly Lazy<IsolatedStorageFile> store = new Lazy<IsolatedStorageFile>(IsolatedStorageFile.GetUserStoreForApplication);

		public Task CreateDirectoryAsync(string path)
		{
			store.Value.CreateDirectory(path);
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.Value.DirectoryExists(path));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.Value.FileExists(path));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.Value.GetLastWriteTime(path));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(store.Value.OpenFile(path, mode, access));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.Value.OpenFile(path, mode, access, share));
	}
}
