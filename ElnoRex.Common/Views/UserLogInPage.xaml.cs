/*
 * Runs the login screen for a UserViewModel. Pressing Return in the username field moves focus to
 * the password field, and Return in the password field runs the login command. Typing a username
 * clears the password-reset flag. Two tap handlers push the forgot-password and reset-request
 * pages through a single guarded push. The view model's load events are attached and detached
 * through the base class's hooks. A finished load pops this page and hands navigation to App,
 * while a failed load either sets the reset flag or passes the failure to App. Leaving the page
 * blanks the stored password.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Rallania.Forms.Constraints;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using FFImageLoading.Forms;
using ElnoRex.Common.Helpers;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    public partial class UserLogInPage : LoadablePage<UserViewModel>
    {
        #region Fields

        /// <summary>
        /// True from the start of a push until PushAsync completes, so the tap handlers can tell
        /// that a push is still in progress.
        /// </summary>
        private bool _isNavigating;

        #endregion

        #region Members

        public UserLogInPage(UserViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();

            usernameEntry.Completed += (sender, e) =>
                {
                    passwordEntry.Focus();
                };

            usernameEntry.TextChanged += (sender, e) =>
                {
                    // Any edit to the username drops the reset flag set by LoadFailed, so the flag
                    // only reflects the name that actually failed.
                    ViewModel.PasswordResetRequired = false;
                };

            passwordEntry.Completed += (sender, e) =>
                {
                    // Checking CanExecute first stops Return in the password field from bypassing
                    // the command's own enabled state.
                    if (ViewModel.LogInCommand.CanExecute(null))
                    {
                        ViewModel.LogInCommand.Execute(null);
                    }
                };

            Device.OnPlatform(
                iOS: () =>
                    {
                        // Sets the title of the back button that iOS shows on pages pushed on top
                        // of this one.
                        NavigationPage.SetBackButtonTitle(
                            this,
                            AppResources.BackButtonTitleIOS);
                    });
        }

        #endregion

        #region Callbacks

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Relying on the platform to ensure correct values are passed.")]
        public async void ForgotPasswordClicked(object sender, EventArgs args)
        {
            await PushOnceAsync(() => new UserForgotPasswordPage(ViewModel));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Relying on the platform to ensure correct values are passed.")]
        public async void RequestResetPasswordClicked(object sender, EventArgs args)
        {
            await PushOnceAsync(() => new UserRequestPasswordResetPage(ViewModel));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both reset pages share this page's view model; a second tap while one is being pushed
        /// is ignored.
        /// </summary>
        private async Task PushOnceAsync(Func<Page> createPage)
        {
            if (_isNavigating)
            {
                return;
            }

            _isNavigating = true;
            await Navigation.PushAsync(createPage());
            // The flag is reset only after the push has finished, so taps made during the
            // transition return early.
            _isNavigating = false;
        }

        protected override void OnDisappearing()
        {
            // Clear the text in the password field - no need to store it in memory any longer
            ViewModel.Password = string.Empty;

            base.OnDisappearing();
        }

        protected override void AttachEventHandlers()
        {
            // DetachEventHandlers removes these same method-group delegates, which compare equal,
            // so the handlers pair up exactly.
            ViewModel.LoadFinished += LoadFinished;
            ViewModel.LoadFailed += LoadFailed;
        }

        protected override void DetachEventHandlers()
        {
            ViewModel.LoadFinished -= LoadFinished;
            ViewModel.LoadFailed -= LoadFailed;
        }

        /// <summary>
        /// Actions to perform when successfully loading.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments for the event.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Relying on the platform to ensure correct values are passed.")]
        private async void LoadFinished(object sender, LoadFinishedEventArgs args)
        {
            // The page is popped without animation before App.NavigateTo, so it is already off the
            // stack when the app moves on.
            await Navigation.PopAsync(false);
            App.NavigateTo();
        }

        /// <summary>
        /// Actions to perform when unable to load.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments for the event.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Relying on the platform to ensure correct values are passed.")]
        private async void LoadFailed(object sender, LoadFailedEventArgs args)
        {
            // Only a password-reset-required failure is handled here, by raising the flag on the
            // view model; every other failure goes to App.HandleException with this page passed
            // in.
            if (args.Failure is Rallania.Cloud.Auth.Exceptions.PasswordResetRequiredException)
            {
                ViewModel.PasswordResetRequired = true;
            }
            else
            {
                await App.HandleException(this, args.Failure);
            }
        }

        #endregion
    }
}
