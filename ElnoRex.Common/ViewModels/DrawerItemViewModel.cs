/*
 * Describes one drawer menu entry. The constructor maps an ItemKind to a localized title, an icon
 * file name and a flag for entries limited to named users, and it keeps the kind for later lookup.
 */
using ElnoRex.Common.Resx;
using Rallania.Forms.ViewModels;

namespace ElnoRex.Common.ViewModels
{
    public class DrawerItemViewModel : CellViewModel
    {
        public DrawerItemViewModel (ItemKind kind)
        {
            Kind = kind;
            // A value outside the four cases leaves Title and Icon unset and NamedUsersOnly false.
            switch (kind)
            {
                case ItemKind.User:
                    Title = AppResources.AccountMenuItemLabel;
                    Icon = "ic_person_white_24dp.png";
                    NamedUsersOnly = false;
                    break;
                case ItemKind.Event:
                    Title = AppResources.EventMenuItemLabel;
                    Icon = "ic_schedule_white_24dp.png";
                    NamedUsersOnly = true;
                    break;
                case ItemKind.Balance:
                    Title = AppResources.BalanceMenuItemLabel;
                    Icon = "ic_toll_white_24dp.png";
                    NamedUsersOnly = true;
                    break;
                case ItemKind.About:
                    Title = AppResources.AboutMenuItemLabel;
                    Icon = "ic_info_white_24dp.png";
                    NamedUsersOnly = false;
                    break;
            }
        }

        public enum ItemKind
        {
            Event, Balance, User, About
        }

        public ItemKind Kind { get; }

        /// <summary>
        /// The constructor sets this to true only for Event and Balance.
        /// </summary>
        public bool NamedUsersOnly { get; }

    }
}
