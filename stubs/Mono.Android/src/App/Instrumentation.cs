// Stands in for Android.App.Instrumentation: how the system drives an activity's life cycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public class Instrumentation
	{
		/// <summary>
		/// The intents activities asked the system to start, oldest first (no other app is here to
		/// open them).
		/// </summary>
		public IList<Intent> StartedActivities { get; } = new List<Intent>();

		public virtual void CallActivityOnCreate(Activity activity, Bundle icicle)
		{
			activity.Instrumentation = this;
			activity.OnCreate(icicle);
		}

		public virtual void CallActivityOnDestroy(Activity activity)
		{
			activity.OnDestroy();
		}

		/// <summary>
		/// Replaces the activity by a new instance of its class, as Activity.Recreate asks.
		/// </summary>
		public virtual void CallActivityOnRecreate(Activity activity)
		{
			CallActivityOnDestroy(activity);
			CallActivityOnCreate((Activity)Activator.CreateInstance(activity.GetType()), null);
		}

		public virtual void ExecStartActivity(Activity who, Intent intent)
		{
			StartedActivities.Add(intent);
		}
	}
}
