using System;
using System.Collections.Generic;

using Xamarin.Forms;

using ElnoRex.Common.ViewModels;

namespace ElnoRex.Common.Views
{
	public partial class DrawerPage : ContentPage
	{
		/// <summary>
		/// Raised when a "NavigateTo" message arrives with a null kind, after the page cache has
		/// been emptied.
		/// </summary>
		public Action CacheCleared;
		/// <summary>
		/// Receives the kind stored in itemKind each time PageSelection is assigned, so that field
		/// must be updated before the page is.
		/// </summary>
		public Action<DrawerItemViewModel.ItemKind> PageSelectionChanged;

		private Page pageSelection;

		private DrawerItemViewModel.ItemKind itemKind;

		/// <summary>
		/// Holds one lazily created page per item kind, so revisiting a kind reuses its existing
		/// page and state.
		/// </summary>
		private Dictionary<DrawerItemViewModel.ItemKind, Page> pages;

		public DrawerPage (DrawerViewModel viewModel)
		{
			InitializeComponent ();

			// Page cache
			pages = new Dictionary<DrawerItemViewModel.ItemKind, Page>();

			Icon = AppStyle.DrawerIconSource;

			BindingContext = viewModel;

			listView.SelectedItem = viewModel.DefaultMenuItem;

			// A null kind resets the app: every cached page is dropped and the default menu item's
			// page is rebuilt from scratch.
			MessagingCenter.Subscribe<App, DrawerItemViewModel.ItemKind?>(this, "NavigateTo", (sender, itemKind) => {
				if (itemKind == null) {
					pages.Clear ();
					if (CacheCleared != null) {
						CacheCleared();
					}
				}

				ItemKindSelection = itemKind ?? ViewModel.DefaultMenuItem.Kind;
			});
		}

		public DrawerViewModel ViewModel {
			get {
				return BindingContext as DrawerViewModel;
			}
		}

		public Page PageSelection {
			get {
				return pageSelection;
			}
			// The setter always fires PageSelectionChanged, even when the same cached page is
			// assigned again.
			set {
				pageSelection = value;

				if (PageSelectionChanged != null) {
					PageSelectionChanged(itemKind);
				}
			}
		}

		public DrawerItemViewModel.ItemKind ItemKindSelection {
			get {
				return itemKind;
			}
			set {
				itemKind = value;

				UpdatePageSelection(itemKind);
			}
		}

		protected async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var listView = sender as ListView;
			var menuItem = listView.SelectedItem as DrawerItemViewModel;

			// A cleared selection, such as the deselect at the end of this method, is ignored
			// here.
			if (menuItem == null) return;

			// Items limited to named users need a current user; without one, an alert is shown and
			// the selection goes back to the default item.
			if (menuItem.NamedUsersOnly) {
				var service = (App.Current as App).Service;
				var isUserIdentified = service.CurrentUser != null;

				if (isUserIdentified == false) {
					await DisplayAlert (Resx.AppResources.AlertNamedUsersOnlyTitle, 
					                    Resx.AppResources.AlertNamedUsersOnlyMessage, 
					                    Resx.AppResources.OK);
					listView.SelectedItem = ViewModel.DefaultMenuItem;
					return;
				}
			}

			ItemKindSelection = menuItem.Kind;

			// Deselect so item can be selected again
			listView.SelectedItem = null;
		}

		/// <summary>
		/// For example, selecting Event the first time creates and caches an EventPage, and
		/// selecting it again reuses that page. A kind with no case below leaves PageSelection
		/// unchanged and fires no event.
		/// </summary>
		protected void UpdatePageSelection(DrawerItemViewModel.ItemKind itemKind)
		{
			if (pages.ContainsKey (itemKind)) {
				PageSelection = pages [itemKind];
			} else {
				// Create the correct screen for the selected item
				switch (itemKind) {
				case DrawerItemViewModel.ItemKind.User:
					PageSelection = new UserPage ();
					pages [DrawerItemViewModel.ItemKind.User] = PageSelection;
					break;
				case DrawerItemViewModel.ItemKind.Event:
					PageSelection = new EventPage ();
					pages [DrawerItemViewModel.ItemKind.Event] = PageSelection;
					break;
				case DrawerItemViewModel.ItemKind.Balance:
					PageSelection = new BalancePage ();
					pages [DrawerItemViewModel.ItemKind.Balance] = PageSelection;
					break;
				case DrawerItemViewModel.ItemKind.About:
					PageSelection = new AboutPage ();
					pages [DrawerItemViewModel.ItemKind.About] = PageSelection;
					break;
				}
			}
		}
	}
}
