// Stands in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: the renderer of a Forms application on an activity.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsApplicationActivity : Activity
	{
		Application application;
		readonly List<Page> shown = new List<Page>();
		readonly HashSet<Page> watched = new HashSet<Page>();
		readonly List<Dialog> dialogs = new List<Dialog>();

		/// <summary>
		/// The open alerts and action sheets, the topmost last.
		/// </summary>
		public IReadOnlyList<Dialog> Dialogs => dialogs;

		protected void LoadApplication(Application application)
		{
			this.application = application;
			Application.SetCurrentApplication(application);
			application.PropertyChanged += OnPagePropertyChanged;
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (sender, arguments) =>
			{
				var choices = new List<string>();
				if (arguments.Cancel != null) choices.Add(arguments.Cancel);
				if (arguments.Accept != null) choices.Add(arguments.Accept);
				Show(new Dialog(arguments.Title, arguments.Message, choices, choice => arguments.SetResult(choice != null && choice == arguments.Accept)));
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (sender, arguments) =>
			{
				var choices = new List<string>();
				if (arguments.Destruction != null) choices.Add(arguments.Destruction);
				choices.AddRange(arguments.Buttons ?? Enumerable.Empty<string>());
				if (arguments.Cancel != null) choices.Add(arguments.Cancel);
				Show(new Dialog(arguments.Title, null, choices, arguments.SetResult));
			});
			UpdateShownPages();
		}

		public void Answer(Dialog dialog, string choice)
		{
			dialogs.Remove(dialog);
			dialog.Answer(choice);
		}

		void Show(Dialog dialog) => dialogs.Add(dialog);

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
		}

		/// <summary>
		/// Back closes the topmost dialog, then an open drawer, then asks the pages (a navigation
		/// page pops); when none takes it the activity finishes.
		/// </summary>
		public override void OnBackPressed()
		{
			if (dialogs.Count > 0)
			{
				Answer(dialogs[dialogs.Count - 1], null);
				return;
			}
			if (application?.MainPage is FlyoutPage flyout && flyout.IsPresented)
			{
				flyout.IsPresented = false;
				return;
			}
			if (application?.MainPage?.SendBackButtonPressed() == true)
				return;
			base.OnBackPressed();
		}

		protected override void OnDestroy()
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
			MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
			if (application != null)
				application.PropertyChanged -= OnPagePropertyChanged;
			foreach (var page in watched)
				page.PropertyChanged -= OnPagePropertyChanged;
			watched.Clear();
			for (var i = shown.Count - 1; i >= 0; i--)
				shown[i].SendDisappearing();
			shown.Clear();
			base.OnDestroy();
		}

		void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Application.MainPage):
				case nameof(FlyoutPage.Detail):
				case nameof(FlyoutPage.Flyout):
				case nameof(NavigationPage.CurrentPage):
					UpdateShownPages();
					break;
			}
		}

		/// <summary>
		/// What a renderer does as the tree changes: every page in it is platform-enabled, the ones
		/// on screen (the root, the drawer, the detail and the top of each navigation stack) get
		/// Appearing, and the ones that left the screen get Disappearing.
		/// </summary>
		void UpdateShownPages()
		{
			var now = new List<Page>();
			Collect(application.MainPage, now);
			foreach (var page in shown.Where(page => !now.Contains(page)).Reverse().ToList())
			{
				shown.Remove(page);
				page.SendDisappearing();
			}
			foreach (var page in now.Where(page => !shown.Contains(page)))
			{
				shown.Add(page);
				page.SendAppearing();
			}
		}

		void Collect(Page page, List<Page> onScreen)
		{
			if (page == null)
				return;
			page.IsPlatformEnabled = true;
			if (watched.Add(page))
				page.PropertyChanged += OnPagePropertyChanged;
			onScreen.Add(page);
			if (page is FlyoutPage flyout)
			{
				Collect(flyout.Flyout, onScreen);
				Collect(flyout.Detail, onScreen);
			}
			else if (page is NavigationPage navigation)
			{
				foreach (var below in navigation.Navigation.NavigationStack)
				{
					below.IsPlatformEnabled = true;
				}
				Collect(navigation.CurrentPage, onScreen);
			}
		}
	}
}
