// Stands in for Android.App.Activity: the screen the system creates, starts and destroys.
using Android.Content;
using Android.OS;

namespace Android.App
{
	public class Activity : Context
	{
		internal Instrumentation Instrumentation;

		protected internal virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected internal virtual void OnDestroy()
		{
		}

		protected internal virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void StartActivity(Intent intent)
		{
			Instrumentation.ExecStartActivity(this, intent);
		}

		public virtual void Recreate()
		{
			Instrumentation.CallActivityOnRecreate(this);
		}

		public virtual void Finish()
		{
			// Finish destroys the activity at once here, while Android's Finish only asks the
			// system, which calls OnDestroy later.
			Instrumentation.CallActivityOnDestroy(this);
		}
	}
}
