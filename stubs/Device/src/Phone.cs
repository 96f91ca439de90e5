// Stands in for an Android phone: starts an activity as the system does, shows its screen as text and takes a user's touches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace Handset
{
	/// <summary>
	/// The phone. <c>new Phone()</c> starts ElnoRex.Droid.MainActivity on a main thread of its own;
	/// every call below runs on that thread and waits for it. The app works asynchronously, so
	/// after a touch use WaitFor to see its effect. Dispose ends the app (as if its process were
	/// killed) so another Phone can start in the same process.
	/// </summary>
	public sealed class Phone : IDisposable
	{
		static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

		readonly MainLooper looper = new MainLooper();
		readonly ActivityManager instrumentation = new ActivityManager();
		bool disposed;

		public Phone() : this(typeof(ElnoRex.Droid.MainActivity))
		{
		}

		public Phone(Type activityType)
		{
			try
			{
				looper.Run(() => instrumentation.CallActivityOnCreate((Activity)Activator.CreateInstance(activityType), null), Patience);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// The URIs the app asked the system to view (Device.OpenUri), oldest first.
		/// </summary>
		public IReadOnlyList<string> Opened => Run(() => instrumentation.StartedActivities.Where(intent => intent.Data != null).Select(intent => intent.Data.ToString()).ToList());

		/// <summary>
		/// Everything the app asked the system to start (views, choosers), oldest first.
		/// </summary>
		public IReadOnlyList<string> Started => Run(() => instrumentation.StartedActivities.Select(intent => intent.ToString()).ToList());

		/// <summary>
		/// The visible screen as text: "== title ==", "toolbar: [A] | [B]", labels as they read,
		/// "{placeholder: text}" for entries, "[text]" for buttons, " (disabled)" after what cannot
		/// be used, "- a | b" for list rows, "# header" for group headers, "(busy)" while an
		/// activity indicator runs, and last an open alert: "-- title --", message, "(choice) ...".
		/// </summary>
		public string Screen() => Run(() => Read().Text);

		/// <summary>
		/// Taps the button, toolbar item or list row showing this text (exact text first, then
		/// the first that contains it; a button without text shows as "[]" and takes ""). While an
		/// alert is open, answers it instead.
		/// </summary>
		public void Tap(string text) => Run(() =>
		{
			var screen = Read();
			if (screen.Dialog != null)
			{
				Answer(screen, text);
				return;
			}
			var target = screen.Targets.FirstOrDefault(t => t.text == text);
			if (target.tap == null)
				target = screen.Targets.FirstOrDefault(t => t.text != null && t.text.Contains(text));
			if (target.tap == null)
				throw new InvalidOperationException("nothing to tap shows \"" + text + "\":\n" + screen.Text);
			if (!target.enabled)
				throw new InvalidOperationException("\"" + text + "\" is disabled:\n" + screen.Text);
			target.tap();
		});

		/// <summary>
		/// Types into the entry with this placeholder, replacing its text.
		/// </summary>
		public void Type(string placeholder, string text) => Run(() => Find(placeholder).Text = text);

		/// <summary>
		/// Presses the keyboard's return key in the entry with this placeholder.
		/// </summary>
		public void Return(string placeholder) => Run(() => Find(placeholder).SendCompleted());

		public void Back() => Run(() => instrumentation.Activity?.OnBackPressed());

		public void Drawer() => Run(() =>
		{
			var screen = Read();
			if (screen.Flyout == null)
				throw new InvalidOperationException("this screen has no drawer:\n" + screen.Text);
			screen.Flyout.IsPresented = true;
		});

		/// <summary>
		/// Pulls down the first list on screen that can be refreshed.
		/// </summary>
		public void Refresh() => Run(() =>
		{
			var screen = Read();
			var list = screen.Lists.FirstOrDefault(l => l.IsPullToRefreshEnabled && l.IsEnabled);
			if (list == null)
				throw new InvalidOperationException("no list here can be pulled to refresh:\n" + screen.Text);
			list.BeginRefresh();
		});

		/// <summary>
		/// Answers the open alert or action sheet with one of its choices.
		/// </summary>
		public void Answer(string choice) => Run(() => Answer(Read(), choice));

		/// <summary>
		/// Reads the screen every 50 ms until it contains the text; throws TimeoutException with
		/// the last screen when it does not within the timeout (10 s if none is given).
		/// </summary>
		public string WaitFor(string text, TimeSpan? timeout = null) => WaitFor(screen => screen.Contains(text), timeout, "\"" + text + "\"");

		public string WaitFor(Func<string, bool> condition, TimeSpan? timeout = null, string what = "the condition")
		{
			var until = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
			while (true)
			{
				var screen = Screen();
				if (condition(screen))
					return screen;
				if (DateTime.UtcNow > until)
					throw new TimeoutException("the screen did not show " + what + ":\n" + screen);
				Thread.Sleep(50);
			}
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			try
			{
				looper.Run(() =>
				{
					if (instrumentation.Activity != null)
						instrumentation.CallActivityOnDestroy(instrumentation.Activity);
					// The process ends: what Xamarin.Forms keeps in statics goes with it.
					typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
					Application.SetCurrentApplication(null);
				}, Patience);
			}
			finally
			{
				looper.Dispose();
			}
		}

		T Run<T>(Func<T> function)
		{
			if (disposed)
				throw new ObjectDisposedException(nameof(Phone), "this phone is off; a restarted app has a new Phone");
			if (looper.Crash != null)
				throw new InvalidOperationException("the app crashed", looper.Crash);
			return looper.Run(function, Patience);
		}

		void Run(Action action) => Run(() => { action(); return 0; });

		Screen Read() => new Screen(Application.Current, instrumentation.Activity as FormsApplicationActivity);

		Entry Find(string placeholder)
		{
			var screen = Read();
			if (!screen.Entries.TryGetValue(placeholder, out var entry))
				throw new InvalidOperationException("no entry shows \"" + placeholder + "\":\n" + screen.Text);
			if (!entry.IsEnabled)
				throw new InvalidOperationException("\"" + placeholder + "\" is disabled:\n" + screen.Text);
			return entry;
		}

		void Answer(Screen screen, string choice)
		{
			if (screen.Dialog == null || !screen.Dialog.Choices.Contains(choice))
				throw new InvalidOperationException("no alert offers \"" + choice + "\":\n" + screen.Text);
			((FormsApplicationActivity)instrumentation.Activity).Answer(screen.Dialog, choice);
		}

		/// <summary>
		/// The system side of the activity's life: which activity runs now.
		/// </summary>
		sealed class ActivityManager : Instrumentation
		{
			public Activity Activity { get; private set; }

			public override void CallActivityOnCreate(Activity activity, Bundle icicle)
			{
				Activity = activity;
				base.CallActivityOnCreate(activity, icicle);
			}

			public override void CallActivityOnDestroy(Activity activity)
			{
				base.CallActivityOnDestroy(activity);
				if (Activity == activity)
					Activity = null;
			}
		}
	}
}
