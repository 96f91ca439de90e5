using System;
using System.Collections.ObjectModel;
using ElnoRex.Common.Resx;
using Rallania.Forms.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.ViewModels
{
    public class DrawerViewModel : BaseViewModel
    {
        public DrawerViewModel ()
        {
            Title = AppResources.AppName;
            MenuItems = new ObservableCollection<DrawerItemViewModel> ();
            // Order matters here: Event lands at index 0 and User at index 2, which are the
            // positions EventMenuItem and UserMenuItem read.
            MenuItems.Add(new DrawerItemViewModel(DrawerItemViewModel.ItemKind.Event));
            MenuItems.Add(new DrawerItemViewModel(DrawerItemViewModel.ItemKind.Balance));
            MenuItems.Add(new DrawerItemViewModel(DrawerItemViewModel.ItemKind.User));
            MenuItems.Add(new DrawerItemViewModel(DrawerItemViewModel.ItemKind.About));
        }

        /// <summary>
        /// Because this has a public setter, replacing or reordering the collection changes what
        /// the index-based properties return.
        /// </summary>
        public ObservableCollection<DrawerItemViewModel> MenuItems { get; set; }

        public DrawerItemViewModel EventMenuItem
        {
            get { return MenuItems[0]; }
        }

        public DrawerItemViewModel UserMenuItem
        {
            get { return MenuItems[2]; }
        }

        public DrawerItemViewModel DefaultMenuItem
        {
            get
            {
                var service = (Application.Current as App).Service;
                var isNamedUser = service.CurrentUser != null;
                // With a non-null CurrentUser the drawer starts on the Event item; otherwise it
                // starts on the User item.
                return isNamedUser ? EventMenuItem : UserMenuItem;
            }
        }

        public string Copyright
        {
            get
            {
                // The year comes from the clock on each read, so the string is rebuilt every time
                // it is requested.
                return string.Format(AppResources.Copyright,
                                     AppResources.AppName,
                                     App.VersionName,
                                     DateTime.Now.Year,
                                     AppResources.CompanyName);
            }
        }
    }
}
