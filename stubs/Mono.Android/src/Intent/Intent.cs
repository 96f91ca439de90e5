// Stands in for Android.Content.Intent: what an activity asks the system to start.
using System;
using System.Collections.Generic;

namespace Android.Content
{
	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryAppEmail = "android.intent.category.APP_EMAIL";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Uri data) : this(action)
		{
			Data = data;
		}

		public string Action { get; }

		public Uri Data { get; }

		public ICollection<string> Categories { get; } = new List<string>();

		public IDictionary<string, object> Extras { get; } = new Dictionary<string, object>();

		public Intent AddCategory(string category)
		{
			Categories.Add(category);
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Extras[ExtraIntent] = target;
			chooser.Extras[ExtraTitle] = title;
			return chooser;
		}

		/// <summary>
		/// Prints the action, data, categories, title and target plainly, while Android's
		/// Intent.ToString gives an "Intent { act=... dat=... }" form instead.
		/// </summary>
		public override string ToString()
		{
			var text = Data != null ? Action + " " + Data : Action;
			foreach (var category in Categories)
				text += " [" + category + "]";
			if (Extras.TryGetValue(ExtraTitle, out var title))
				text += " \"" + title + "\"";
			if (Extras.TryGetValue(ExtraIntent, out var target))
				text += " (" + target + ")";
			return text;
		}
	}
}
