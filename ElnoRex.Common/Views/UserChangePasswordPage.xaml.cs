/*
 * Lets the user change a password. The three entries pass focus along on return, and the last one
 * runs the view model's ChangePasswordCommand if it can execute. The page listens to the view
 * model's load events: a finished load of that command pops the page off the navigation stack, and
 * any failed load is handed to App.HandleException.
 */
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using System;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    public partial class UserChangePasswordPage : LoadablePage<UserViewModel>
    {
        private bool _isNavigating;

        public UserChangePasswordPage(UserViewModel viewModel) : base(viewModel)
        {
            this.InitializeComponent();
            this.oldPasswordEntry.Completed += delegate { this.newPasswordEntry.Focus(); };
            this.newPasswordEntry.Completed += delegate { this.repeatPasswordEntry.Focus(); };
            this.repeatPasswordEntry.Completed += delegate
            {
                // The CanExecute check stops the return key from running the command while the
                // view model disallows it.
                if (this.ViewModel.ChangePasswordCommand.CanExecute(null))
                {
                    this.ViewModel.ChangePasswordCommand.Execute(null);
                }
            };
        }

        /// <summary>
        /// Keep in step with DetachEventHandlers, so that each subscription added here is also
        /// removed.
        /// </summary>
        protected override void AttachEventHandlers()
        {
            this.ViewModel.LoadFinished += this.LoadFinished;
            this.ViewModel.LoadFailed += this.LoadFailed;
        }

        protected override void DetachEventHandlers()
        {
            this.ViewModel.LoadFinished -= this.LoadFinished;
            this.ViewModel.LoadFailed -= this.LoadFailed;
        }

        /// <summary>
        /// Context is compared by reference with the command, so loads started by anything else
        /// leave the page open.
        /// </summary>
        private async void LoadFinished(object sender, LoadFinishedEventArgs args)
        {
            // The password has been changed, so the form is done.
            if (args.Context == this.ViewModel.ChangePasswordCommand)
            {
                await this.Navigation.PopAsync();
            }
        }

        private async void LoadFailed(object sender, LoadFailedEventArgs args)
        {
            // The page is passed with the failure so the shared handler can act on this page.
            await App.HandleException(this, args.Failure);
        }
    }
}
