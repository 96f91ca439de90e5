/*
 * Requests a password reset from a page bound to a UserViewModel. Pressing enter in the username
 * field runs the view model's reset-request command if it can run. The page then follows the view
 * model's load events. A finished load whose context is the confirm-reset command pops the page
 * off the navigation stack, and any load failure goes to the app's exception handler.
 */
using Rallania.Cloud.Core;
using Rallania.Forms.Services;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using ElnoRex.Common.ViewModels;
using ElnoRex.Common.Resx;
using Xamarin.Forms;

// ReSharper disable once CheckNamespace
namespace ElnoRex.Common.Views
{
    public partial class UserRequestPasswordResetPage : LoadablePage<UserViewModel>
    {
        private bool _isNavigating = false;

        public UserRequestPasswordResetPage(UserViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();

            // Go to the submit request on enter
            usernameEntry.Completed +=  (sender, e) =>
            {
                // Checking CanExecute first keeps enter from running the command while the view
                // model has it disabled.
                if (ViewModel.RequestPasswordResetCommand.CanExecute(null))
                    ViewModel.RequestPasswordResetCommand.Execute(null);
            };

            // Set the back button title on iOS.
            Device.OnPlatform(() =>
            {
                NavigationPage.SetBackButtonTitle(this, AppResources.BackButtonTitleIOS);
            });
        }

        protected override void AttachEventHandlers()
        {
            ViewModel.LoadFinished += LoadFinished;
            ViewModel.LoadFailed += LoadFailed;
        }

        /// <summary>
        /// Removes exactly the handlers AttachEventHandlers adds; without it, a later attach would
        /// subscribe them twice and a confirmed reset would pop the page twice.
        /// </summary>
        protected override void DetachEventHandlers()
        {
            ViewModel.LoadFinished -= LoadFinished;
            ViewModel.LoadFailed -= LoadFailed;
        }

        private async void LoadFinished(object sender, LoadFinishedEventArgs args)
        {
            // Only a completed reset goes back; resending the code from the e-mail field stays.
            if (args.Context == ViewModel.ConfirmResetPasswordCommand)
                await Navigation.PopAsync();
        }

        private async void LoadFailed(object sender, LoadFailedEventArgs args)
        {
            await App.HandleException(this, args.Failure);
        }
    }
}
