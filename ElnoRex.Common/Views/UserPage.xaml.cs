/*
 * Account page: it builds its own UserViewModel and passes that same instance to each log-in,
 * sign-up and change-password page it pushes. It refreshes the user each time it appears, asks for
 * confirmation before logging out, and hands view-model load failures to App.HandleException.
 */
using System;
using System.Threading.Tasks;
using Rallania.Forms.ViewModels;
using Rallania.Forms.Views;
using ElnoRex.Common.Resx;
using ElnoRex.Common.ViewModels;
using Xamarin.Forms;

namespace ElnoRex.Common.Views
{
	public partial class UserPage : LoadablePage<UserViewModel>
	{
		#region Fields
		bool _isNavigating;
		#endregion

		#region Constructors
		public UserPage() : base(new UserViewModel())
		{
			InitializeComponent();

			passwordEntry.Focused += PasswordFocused;
			// Pressing Return in the first-name entry moves focus to the last-name entry.
			firstNameEntry.Completed += (sender, args) => lastNameEntry.Focus();

			// Only the iOS action is given, so the back-button title is set only on iOS.
			Device.OnPlatform(() => NavigationPage.SetBackButtonTitle(this, AppResources.BackButtonTitleIOS));
		}
		#endregion

		#region Methods
		public async void PasswordFocused(object sender, EventArgs args) 
			=> await ScrollToEntry((VisualElement)sender);
		public async void LogInClicked(object sender, EventArgs args) 
			=> await PushOnceAsync(() => new UserLogInPage(ViewModel));
		public async void SignUpClicked(object sender, EventArgs args) 
			=> await PushOnceAsync(() => new UserSignUpPage(ViewModel));
		public async void ChangePasswordClicked(object sender, EventArgs args) 
			=> await PushOnceAsync(() => new UserChangePasswordPage(ViewModel));

		/// <summary>
		/// The form pages share this page's view model; a second tap while one is being pushed is
		/// ignored.
		/// </summary>
		async Task PushOnceAsync(Func<Page> createPage)
		{
			if (_isNavigating)
				return;
			_isNavigating = true;
			await Navigation.PushAsync(createPage());
			// Cleared only after the push finishes, so taps during the push are ignored but later
			// taps work.
			_isNavigating = false;
		}
		public async void LogOutClicked(object sender, EventArgs args)
		{
			// Handle logout confirmation in code behind for internationalisation purposes
			bool confirm = await DisplayAlert(AppResources.LogOutConfirmTitle, AppResources.LogOutConfirmMessage, AppResources.Yes, AppResources.No);

			if (confirm)
			{
				// Focus is taken from all three entries before the view model logs out.
				passwordEntry.Unfocus();
				firstNameEntry.Unfocus();
				lastNameEntry.Unfocus();
				ViewModel.LogOutCommand.Execute();
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Runs on every appearance, including the return from a pushed form page.
			await ViewModel.RefreshUserAsync();
		}

		/// <summary>
		/// Paired with DetachEventHandlers so LoadFailed is added and removed together.
		/// </summary>
		protected override void AttachEventHandlers() 
			=> ViewModel.LoadFailed += LoadFailed; 
		protected override void DetachEventHandlers() 
			=> ViewModel.LoadFailed -= LoadFailed;

		async void LoadFailed(object sender, LoadFailedEventArgs args) 
			=> await App.HandleException(this, args.Failure);
		#endregion
	}
}
