/*
 * Runs a two-step account sign-up page bound to a UserViewModel. Keyboard Completed events move
 * focus between the entries and fire the sign-up and confirmation commands. The view model's load
 * events decide when the page leaves: a finished load pops it once confirmation is no longer
 * pending, and a failed load goes to the app's exception handler. The back button is blocked while
 * a verification code is awaited.
 */
using System;
using ElnoRex.Common.Helpers.Localization;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using Rallania.Forms.Constraints;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    public partial class UserSignUpPage : LoadablePage<UserViewModel>
    {
        private bool _isNavigating;

        public UserSignUpPage (UserViewModel viewModel) : base(viewModel)
        {
            InitializeComponent ();

            usernameEntry.Completed += (sender, e) => {
                passwordEntry.Focus ();
            };

            // CanExecute is checked first, so pressing return with a disabled command does nothing
            // instead of starting sign-up.
            passwordEntry.Completed += (sender, e) => {
                if (ViewModel.SignUpCommand.CanExecute (null)) {
                    ViewModel.SignUpCommand.Execute (null);
                }
            };

            verificationCodeEntry.Completed += (sender, e) => {
                if (ViewModel.ConfirmSignUpCommand.CanExecute (null)) {
                    ViewModel.ConfirmSignUpCommand.Execute (null);
                }
            };

            // Only the first action of OnPlatform is given, which is the iOS one, so the
            // back-button title is set only on iOS.
            Device.OnPlatform (() => NavigationPage.SetBackButtonTitle (this, AppResources.BackButtonTitleIOS));
        }

        protected void OnTermsOfUseClicked (object sender, EventArgs e)
        {
            Device.OpenUri (new Uri (AppResources.AboutTermsURL));
        }

        protected override void AttachEventHandlers ()
        {
            ViewModel.LoadFinished += LoadFinished;
            ViewModel.LoadFailed += LoadFailed;
        }

        /// <summary>
        /// These must remove exactly the handlers added in AttachEventHandlers, or a detached page
        /// would still react to loads.
        /// </summary>
        protected override void DetachEventHandlers ()
        {
            ViewModel.LoadFinished -= LoadFinished;
            ViewModel.LoadFailed -= LoadFailed;
        }

        private async void LoadFinished (object sender, LoadFinishedEventArgs args)
        {
            // The first step leaves MustConfirmSignUp set and shows the code form; the page closes
            // once the account is confirmed. The profile save runs as a load nested in the sign-up
            // or confirmation load, so _isNavigating keeps the page from being popped twice.
            if (!ViewModel.MustConfirmSignUp && !_isNavigating) {
                _isNavigating = true;
                await Navigation.PopAsync ();
            }
        }

        private async void LoadFailed (object sender, LoadFailedEventArgs args)
        {
            // Passing this page lets the handler show the failure in the page's own context.
            await App.HandleException (this, args.Failure);
        }

        protected override bool OnBackButtonPressed ()
        {
            if (ViewModel.MustConfirmSignUp)
            {
                // Returning true consumes the hardware back press, keeping the user on the code
                // form until the sign-up is confirmed.
                return true;
            }

            return base.OnBackButtonPressed ();
        }
    }
}
