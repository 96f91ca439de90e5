using System;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
    public partial class UserForgotPasswordPage : LoadablePage<UserViewModel>
    {
        bool _isNavigating;

        public UserForgotPasswordPage(UserViewModel userViewModel) : base(userViewModel)
        {
            InitializeComponent();

            // Pressing return in the username field submits the reset request, but only when the
            // command reports it can run, so an invalid or busy state is respected just as a bound
            // button would.
            usernameEntry.Completed += (sender, e) =>
                                    {
                                        if (ViewModel.RequestPasswordResetCommand.CanExecute(null))
                                        {
                                            ViewModel.RequestPasswordResetCommand.Execute(null);
                                        }
                                    };
        }

        /// <summary>
        /// Handlers are subscribed as method groups so DetachEventHandlers can remove the very same
        /// delegates; lambdas here could not be unsubscribed.
        /// </summary>
        protected override void AttachEventHandlers()
        {
            ViewModel.LoadFinished += LoadFinished;
            ViewModel.LoadFailed += LoadFailed;
        }

        protected override void DetachEventHandlers()
        {
            ViewModel.LoadFinished -= LoadFinished;
            ViewModel.LoadFailed -= LoadFailed;
        }

        async void LoadFinished(object sender, LoadFinishedEventArgs args)
        {
            // Navigate to login page, which then offers the reset form for the code just sent
            await DisplayAlert(AppResources.UserForgotPasswordPageTitle, AppResources.ForgotPasswordCompleteMessageContent, AppResources.OK);
            // The page is popped only after the alert is dismissed.
            ViewModel.PasswordResetRequired = true;
            // The flag is set before popping so the page shown next already sees it;
            // ConfigureAwait(false) is harmless because nothing follows this await.
            await Navigation.PopAsync().ConfigureAwait(false);
        }

        async void LoadFailed(object sender, LoadFailedEventArgs args)
        {
            // A failed request is passed with this page to the app-wide exception handler.
            await App.HandleException(this, args.Failure);
        }
    }
}
