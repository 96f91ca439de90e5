/*
 * Hosts a drawer as the master page and switches the detail area between navigation pages, one per
 * drawer item kind. The constructor sets the drawer view model, builds the drawer page, caches the
 * starting page, then wires drawer callbacks that reuse or create a cached navigation page and
 * empty the cache on request. On appearing it starts a background refresh of the current user.
 */
using System.Collections.Generic;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    /// <summary>
    /// Root class binding master drawer navigation and managing application page navigation.
    /// </summary>
    public class MainPage : MasterDetailPage
    {
        private DrawerPage master;

        /// <summary>
        /// Keyed by drawer item kind, so returning to an item restores its existing navigation
        /// stack instead of building a new one.
        /// </summary>
        Dictionary<DrawerItemViewModel.ItemKind, NavigationPage> pages;

        public MainPage()
        {
            pages = new Dictionary<DrawerItemViewModel.ItemKind, NavigationPage>();

            BindingContext = new DrawerViewModel();
            Icon = AppStyle.DrawerIconSource;
            // The ViewModel property reads BindingContext, so the binding context must be set
            // before this line or the drawer would receive null.
            Master = this.master = new DrawerPage(ViewModel);

            var navigationPage = new NavigationPage(this.master.PageSelection);
            Detail = navigationPage;

            // Registers the starting page under the drawer's current kind, so selecting that item
            // again reuses it rather than adding a duplicate key.
            pages.Add(master.ItemKindSelection, navigationPage);

            this.master.CacheCleared = () =>
            {
                this.pages.Clear();
            };

            this.master.PageSelectionChanged = (menuType) =>
            {
                NavigationPage targetPage;

                if (pages.ContainsKey(menuType))
                {
                    targetPage = pages[menuType];
                }
                else
                {
                    targetPage = new NavigationPage(master.PageSelection);
                    pages.Add(menuType, targetPage);
                }

                Detail = targetPage;
                // The title is copied from the drawer's selected page after the detail is swapped
                // in.
                Detail.Title = master.PageSelection.Title;

                // On tablets the drawer stays open after a selection; on other idioms it closes.
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    IsPresented = false;
                }
            };
        }

        private DrawerViewModel ViewModel => BindingContext as DrawerViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The refresh is queued and not awaited, so OnAppearing returns at once; exceptions
            // from it are caught and ignored.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await (Application.Current as App).Service.RefreshUserAsync(false);
                }
                catch
                {
                }
            });
        }

        private void ClearCache()
        {
            this.pages.Clear();
        }

        private void OnPageSelectionChanged(DrawerItemViewModel.ItemKind menuType)
        {
            NavigationPage targetPage;

            // This follows the same reuse-or-create lookup as the constructor's selection
            // callback.
            if (pages.ContainsKey(menuType))
            {
                targetPage = pages[menuType];
            }
            else
            {
                targetPage = new NavigationPage(master.PageSelection);
                pages.Add(menuType, targetPage);
            }

            Detail = targetPage;
            Detail.Title = master.PageSelection.Title;

            if (Device.Idiom != TargetIdiom.Tablet)
            {
                IsPresented = false;
            }
        }
    }
}
