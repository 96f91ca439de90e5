// Stands in for Xamarin.Forms' Android system resources: the device styles pages may name.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class ResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}
