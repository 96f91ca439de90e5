// Stands in for Xamarin.Forms.Forms of Xamarin.Forms' Android platform: sets up Xamarin.Forms on the activity's UI thread.
using System.Threading;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }

		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Called on the activity's UI thread: the thread and its SynchronizationContext become
		/// Xamarin.Forms' main thread.
		/// </summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices(activity, SynchronizationContext.Current);
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(null);
			DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
			IsInitialized = true;
		}
	}
}
