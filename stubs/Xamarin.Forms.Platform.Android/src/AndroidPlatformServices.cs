// Stands in for the Android platform services of Xamarin.Forms: main thread, timers, URIs, sizes.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class AndroidPlatformServices : IPlatformServices
	{
		readonly Context context;
		readonly SynchronizationContext mainContext;
		readonly Thread mainThread;

		public AndroidPlatformServices(Context context, SynchronizationContext mainContext)
		{
			this.context = context;
			this.mainContext = mainContext;
			mainThread = Thread.CurrentThread;
		}

		public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

		public string RuntimePlatform => Device.Android;

		/// <summary>
		/// Always Light here, while Xamarin.Forms on Android reads the device's night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => mainContext.Post(_ => action(), null);

		public Ticker CreateTicker() => new AndroidTicker(mainContext);

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using (var client = new HttpClient())
			{
				var response = await client.GetAsync(uri, cancellationToken);
				return await response.Content.ReadAsStreamAsync();
			}
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new AndroidIsolatedStorageFile();

		/// <summary>
		/// As on Android, a URI is opened by asking the system for a VIEW activity.
		/// </summary>
		public void OpenUriAction(Uri uri) => ((Activity)context).StartActivity(new Intent(Intent.ActionView, uri));

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => mainContext.Post(__ =>
			{
				if (!callback())
					timer.Dispose();
			}, null), null, interval, interval);
		}

		public void QuitApplication() => ((Activity)context).Finish();

		/// <summary>
		/// Always a zero size here, while Xamarin.Forms on Android measures the native view.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

		class AndroidTicker : Ticker
		{
			readonly SynchronizationContext mainContext;
			Timer timer;

			public AndroidTicker(SynchronizationContext mainContext)
			{
				this.mainContext = mainContext;
			}

			protected override void EnableTimer() => timer = new Timer(_ => mainContext.Post(__ => SendSignals(), null), null, 16, 16);

			protected override void DisableTimer() => timer?.Dispose();
		}
	}
}
