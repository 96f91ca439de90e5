using System;
using Android.App;
using Android.Content;
using Rallania.Cloud.Auth.Exceptions;
using Rallania.Forms.Services;

namespace ElnoRex.Platform.Service
{
	/// <summary>
	/// The phone as the shared code sees it, on the activity Xamarin.Forms runs in.
	/// </summary>
	public class OBNOLIADevice : IDevice
	{
		public IDisplay Display { get; } = new OBNOLIADisplay();

		private static Activity Activity => (Activity)Xamarin.Forms.Forms.Context;

		/// <summary>
		/// The activity is replaced by a new one, which starts the app from its first page.
		/// </summary>
		public void RestartApp()
		{
			Activity.Recreate();
		}

		/// <summary>
		/// Only a session the backend no longer accepts warrants a fresh start.
		/// </summary>
		public void RestartAppIfNeededForException(Exception ex)
		{
			if (ex is InvalidSessionException)
			{
				RestartApp();
			}
		}

		public void OpenEmailApp(string title)
		{
			var email = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryAppEmail);
			Activity.StartActivity(Intent.CreateChooser(email, title));
		}

		private class OBNOLIADisplay : IDisplay
		{
			public double Scale => Xamarin.Forms.Device.Info.ScalingFactor;
		}
	}
}
