/*
 * Backs the account screens by holding what the user types (username, passwords, verification
 * code, names), exposing one command per account action and forwarding each action to the app-wide
 * service reached through Application.Current. Each command action except log out runs inside
 * LoadAsync with its own command passed as the context, and OnLoadFinished compares that context
 * to decide whether to wipe the password fields. Every text field setter re-evaluates the
 * canExecute predicates of the commands that read it, so buttons enable and disable as the user
 * types. The service pushes the signed-in user and its readiness back through MessagingCenter, and
 * those two values drive the title, the loading flag and the indicator colours.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using ElnoRex.Common.Models;
using ElnoRex.Common.Service;
using ElnoRex.Common.Views;
using Rallania.Cloud.Auth;
using System.Windows.Input;
using ElnoRex.Common.Resx;

namespace ElnoRex.Common.ViewModels
{
	public class UserViewModel : Rallania.Forms.ViewModels.LoadableViewModel
	{
		/// <summary>
		/// Commands are created before the service state is read because assigning CurrentUserModel
		/// below sets Username and Password, whose change callbacks call ChangeCanExecute on these
		/// commands and would throw on a null command.
		/// </summary>
		public UserViewModel()
		{
			// Log in is blocked while a password reset is pending; the username must contain
			// non-whitespace, while the password only has to be non-empty.
			LogInCommand = new Command(async (nothing) => { await LogInAsync(); },
							   canExecute: (nothing) => !PasswordResetRequired && !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrEmpty(Password));
			SignUpCommand = new Command(async (nothing) => { await SignUpAsync(); },
							 canExecute: (nothing) => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrEmpty(Password));
			// Both password fields start empty and so count as matching; for example Username "a"
			// with Password and RepeatPassword both "" already enables saving.
			SaveProfileCommand = new Command(async (nothing) => { await SaveProfileAsync(); },
								 canExecute: (nothing) => !string.IsNullOrWhiteSpace(Username) && (Password == RepeatPassword));


			// Log out has no canExecute predicate, so it is always enabled.
			LogOutCommand = new Command((nothing) => { LogOut(); });

			RequestPasswordResetCommand = new Command(async (nothing) => { await RequestPasswordResetAsync(); },
								 canExecute: (nothing) => !string.IsNullOrWhiteSpace(Username));

			ConfirmResetPasswordCommand = new Command(async (nothing) => { await ConfirmResetPasswordAsync(); },
								 canExecute: (nothing) => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(VerificationCode) && 
										 !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(RepeatPassword) && (Password == RepeatPassword));

			ChangePasswordCommand = new Command(async (nothing) => { await ChangePasswordAsync(); },
								 canExecute: (nothing) => !string.IsNullOrWhiteSpace(OldPassword) &&
										 !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(RepeatPassword) && (Password == RepeatPassword));

			ConfirmSignUpCommand = new Command(async (nothing) => { await ConfirmSignUpAsync(); },
								 canExecute: (nothing) => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(VerificationCode));

			// Resending the code has no canExecute predicate either, so it does not depend on any
			// field.
			ResendConfirmationCodeCommand = new Command(async (nothing) => { await ResendConfirmationCodeAsync(); });

			// Requires Application.Current to be the App; otherwise the as cast yields null and
			// reading Service throws.
			Service.ElnoRexService service = (Application.Current as App).Service;

			CurrentUserModel = service.CurrentUser;
			IsReady = service.IsReady;

			UpdateTitle();

			// Both handlers just assign the properties, so their setters refresh the copied
			// fields, the title and the loading state exactly as the constructor's own assignments
			// did.
			MessagingCenter.Subscribe<ElnoRexService, UserModel>
							(this, "CurrentUser", (ElnoRexService sender, UserModel userModel) => { CurrentUserModel = userModel; });
			MessagingCenter.Subscribe<ElnoRexService, bool>
							(this, IsReadyPropertyName, (ElnoRexService sender, bool isReady) => { IsReady = isReady; });
		}

		private bool _isReady;
		public const string IsReadyPropertyName = "IsReady";
		/// <summary>
		/// The title, IsLoading and both indicator colours are computed from readiness, so the
		/// change callback raises notifications for them, since they have no backing fields of
		/// their own.
		/// </summary>
		public bool IsReady
		{
			get { return _isReady; }
			set
			{
				SetProperty<bool>(ref _isReady, value, IsReadyPropertyName,
					(newValue) => {
						UpdateTitle();
						OnPropertyChanged(IsLoadingPropertyName);
						OnPropertyChanged(ActivityIndicatorBackgroundColorPropertyName);
						OnPropertyChanged(ActivityIndicatorColorPropertyName);
					});
			}
		}

		/// <summary>
		/// A named user gets the account title only once the service is ready; before that, or for
		/// an anonymous user, the welcome title is shown.
		/// </summary>
		private void UpdateTitle()
		{
			Title = IsReady && IsNamedUser ? AppResources.AccountPageTitle : AppResources.WelcomePageTitle;
		}


		private UserModel currentUserModel;
		/// <summary>
		/// A user copies its e-mail and names into the editable fields and marks the view model
		/// named; null clears them and marks it anonymous. Passwords are cleared in both cases, so
		/// any change of user drops typed passwords. No notification is raised for this property
		/// itself; bindings see the change through the copied fields.
		/// </summary>
		public UserModel CurrentUserModel
		{
			get { return currentUserModel; }
			set
			{
				currentUserModel = value;
				if (value != null)
				{
					IsNamedUser = true;
					Username = currentUserModel.Email;
					FirstName = currentUserModel.FirstName;
					LastName = currentUserModel.LastName;
				}
				else
				{
					IsAnonymousUser = true;
					Username = string.Empty;
					FirstName = string.Empty;
					LastName = string.Empty;
				}

				Password = string.Empty;
				RepeatPassword = string.Empty;
			}
		}



		/// <summary>
		/// Set when sign-up returns an unconfirmed user and cleared once ConfirmSignUpAsync has
		/// confirmed and saved the profile.
		/// </summary>
		private bool _mustConfirmSignUp;
		public const string MustConfirmSignUpPropertyName = "MustConfirmSignUp";
		public bool MustConfirmSignUp
		{
			get { return _mustConfirmSignUp; }
			set { SetProperty<bool>(ref _mustConfirmSignUp, value, MustConfirmSignUpPropertyName); }
		}

		/// <summary>
		/// Set only in SignUpAsync, for a confirmed user whose e-mail is not verified.
		/// </summary>
		private bool _mustConfirmEmail;
		public const string MustConfirmEmailPropertyName = "MustConfirmEmail";
		public bool MustConfirmEmail
		{
			get { return _mustConfirmEmail; }
			set { SetProperty<bool>(ref _mustConfirmEmail, value, MustConfirmEmailPropertyName); }
		}

		/// <summary>
		/// A pending reset disables log in; it is cleared after ConfirmResetPasswordAsync succeeds.
		/// </summary>
		private bool _passwordResetRequired;
		public const string PasswordResetRequiredPropertyName = "PasswordResetRequired";
		public bool PasswordResetRequired
		{
			get { return _passwordResetRequired; }
			set
			{
				SetProperty<bool>(ref _passwordResetRequired, value, PasswordResetRequiredPropertyName, 
									(newValue) => { 
										((Command)LogInCommand).ChangeCanExecute(); 
										((Command)SignUpCommand).ChangeCanExecute(); 
										((Command)SaveProfileCommand).ChangeCanExecute(); 
									});
			}
		}


		/// <summary>
		/// Six command predicates read Username, and the callback refreshes exactly those six.
		/// </summary>
		private string username = string.Empty;
		public const string UsernamePropertyName = "Username";
		public string Username
		{
			get { return username; }
			set 
			{ 
				SetProperty<string>(ref username, value, UsernamePropertyName,
									(newValue) => { 
										((Command)LogInCommand).ChangeCanExecute(); 
										((Command)SignUpCommand).ChangeCanExecute(); 
										((Command)RequestPasswordResetCommand).ChangeCanExecute(); 
										((Command)SaveProfileCommand).ChangeCanExecute();
										((Command)ConfirmResetPasswordCommand).ChangeCanExecute();
										((Command)ConfirmSignUpCommand).ChangeCanExecute();
									});
			}
		}

		/// <summary>
		/// Read only by the confirm-reset and confirm-sign-up predicates, which are the two
		/// refreshed here.
		/// </summary>
		private string _verificationCode = string.Empty;
		public const string VerificationCodePropertyName = "VerificationCode";
		public string VerificationCode
		{
			get { return _verificationCode; }
			set 
			{ 
				SetProperty<string>(ref _verificationCode, value, VerificationCodePropertyName,
									(newValue) => { 
										((Command)ConfirmResetPasswordCommand).ChangeCanExecute();
										((Command)ConfirmSignUpCommand).ChangeCanExecute();
									});
			}
		}

		/// <summary>
		/// Five command predicates read Password, and the callback refreshes exactly those five.
		/// </summary>
		private string password = string.Empty;
		public const string PasswordPropertyName = "Password";
		public string Password
		{
			get { return password; }
			set
			{
				SetProperty<string>(ref password, value, PasswordPropertyName,
									(newValue) =>
									{
										((Command)LogInCommand).ChangeCanExecute();
										((Command)SignUpCommand).ChangeCanExecute();
										((Command)SaveProfileCommand).ChangeCanExecute();
										((Command)ConfirmResetPasswordCommand).ChangeCanExecute();
										((Command)ChangePasswordCommand).ChangeCanExecute();
									});
			}
		}

		private string repeatPassword = string.Empty;
		public const string RepeatPasswordPropertyName = "RepeatPassword";
		public string RepeatPassword
		{
			get { return repeatPassword; }
			set
			{
				SetProperty<string>(ref repeatPassword, value, RepeatPasswordPropertyName,
									(newValue) => {
										((Command)SaveProfileCommand).ChangeCanExecute(); 
										((Command)ConfirmResetPasswordCommand).ChangeCanExecute();
										((Command)ChangePasswordCommand).ChangeCanExecute();
									});
			}
		}

		private string _oldPassword = string.Empty;
		public const string OldPasswordPropertyName = "OldPassword";
		public string OldPassword
		{
			get { return _oldPassword; }
			set
			{
				SetProperty<string>(ref _oldPassword, value, OldPasswordPropertyName, (newValue) => { ((Command)ChangePasswordCommand).ChangeCanExecute(); });
			}
		}

		/// <summary>
		/// Only this field stores the user kind; IsNamedUser is its negation, so a change raises
		/// notifications for both names and refreshes the title. It starts false, so the view model
		/// reads as named until the constructor assigns CurrentUserModel.
		/// </summary>
		private bool isAnonymousUser;
		public const string IsAnonymousUserPropertyName = "IsAnonymousUser";
		public bool IsAnonymousUser
		{
			get { return isAnonymousUser; }
			set
			{
				if (isAnonymousUser != value)
				{
					isAnonymousUser = value;
					UpdateTitle();
					OnPropertyChanged(IsAnonymousUserPropertyName);
					OnPropertyChanged(IsNamedUserPropertyName);
				}
			}
		}

		public const string IsNamedUserPropertyName = "IsNamedUser";
		public bool IsNamedUser
		{
			get { return !IsAnonymousUser; }
			set { IsAnonymousUser = !value; }
		}

		private string firstName = string.Empty;
		public const string FirstNamePropertyName = "FirstName";
		public string FirstName
		{
			get { return firstName; }
			set
			{
				SetProperty<string>(ref firstName, value, FirstNamePropertyName,
									(newValue) => {
										((Command)SignUpCommand).ChangeCanExecute();
										((Command)SaveProfileCommand).ChangeCanExecute();
									});
			}
		}

		private string lastName = string.Empty;
		public const string LastNamePropertyName = "LastName";
		public string LastName
		{
			get { return lastName; }
			set
			{
				SetProperty<string>(ref lastName, value, LastNamePropertyName,
									(newValue) => {
										((Command)SignUpCommand).ChangeCanExecute();
										((Command)SaveProfileCommand).ChangeCanExecute();
									});
			}
		}

		public const string ActivityIndicatorBackgroundColorPropertyName = "ActivityIndicatorBackgroundColor";
		/// <summary>
		/// Before the service is ready the indicator sits on a transparent background in the brand
		/// colour; once ready it uses the styled background with white.
		/// </summary>
		public Color ActivityIndicatorBackgroundColor
		{
			get { return IsReady ? AppStyle.ActivityIndicatorBackgroundColor : Color.Transparent; }
		}

		public const string ActivityIndicatorColorPropertyName = "ActivityIndicatorColor";
		public Color ActivityIndicatorColor
		{
			get { return IsReady ? Color.White : AppStyle.BrandColor1; }
		}


		public ICommand LogInCommand { get; protected set; }

		public async Task LogInAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				// The username is lowercased before it goes to the service, with the invariant
				// culture's rules, as the service lowercases the e-mail at sign-up.
				var cleanUsername = Username.ToLowerInvariant();
				await service.LogInAsync(cleanUsername, Password);
			},
			LogInCommand);
		}


		public ICommand SignUpCommand { get; protected set; }

		public async Task SignUpAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				ICloudUser user = await service.SignUpAsync(Username, Password);
				// An unconfirmed sign-up waits for a verification code through ConfirmSignUpAsync,
				// while a confirmed one with a verified e-mail saves the profile at once; any
				// other status leaves the switch with no change.
				switch (user.Status)
				{
					case UserStatus.Unconfirmed:
						MustConfirmSignUp = true;
						break;
					case UserStatus.Confirmed:
						if (user.EmailVerified)
						{
							await SaveProfileAsync();
						}
						else
						{
							MustConfirmEmail = true;
							throw new NotSupportedException();
						}
						break;
				}
			},
			SignUpCommand);
		}

		public ICommand SaveProfileCommand { get; protected set; }

		public async Task SaveProfileAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;

				// A null current user means the account is new, so a fresh model takes its e-mail
				// from Username; an existing model is edited in place, keeping its e-mail, and
				// only the names are overwritten.
				bool isNewUser = (null == this.CurrentUserModel);
				UserModel updatedUser = isNewUser ? new UserModel() : this.CurrentUserModel;
				if (isNewUser)
				{
					updatedUser.Email = this.Username;
				}
				updatedUser.FirstName = this.FirstName;
				updatedUser.LastName = this.LastName;

				await service.SaveProfileAsync(updatedUser);
				// Reached only when the awaited save returns without throwing.
				App.DisplayAlert(AppResources.UserSavedTitle, AppResources.UserSavedMessage, AppResources.OK);
			},
			SaveProfileCommand);
		}

		public ICommand LogOutCommand { get; protected set; }

		/// <summary>
		/// Unlike the other actions this is not wrapped in LoadAsync; the call goes straight to the
		/// service.
		/// </summary>
		public void LogOut()
		{
			ElnoRexService service = (Application.Current as App).Service;
			service.LogOut();
		}


		public ICommand ConfirmSignUpCommand { get; protected set; }

		public async Task ConfirmSignUpAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				// Confirmation sends the password along with the code; MustConfirmSignUp is
				// cleared last, so if either awaited call throws, the flag stays set.
				await service.ConfirmSignUpAsync(Username, Password, VerificationCode);

				await SaveProfileAsync();
				MustConfirmSignUp = false;
			},
			ConfirmSignUpCommand);
		}

		public ICommand ResendConfirmationCodeCommand { get; protected set; }

		public async Task ResendConfirmationCodeAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				await service.ResendConfirmationCodeAsync();
			},
			ResendConfirmationCodeCommand);
		}

		public ICommand RequestPasswordResetCommand { get; protected set; }

		public async Task RequestPasswordResetAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				// Lowercased the same way as in LogInAsync before the reset is requested.
				var cleanUsername = Username.ToLowerInvariant();
				await service.RequestPasswordResetAsync(cleanUsername);
			},
			RequestPasswordResetCommand);
		}


		public ICommand ConfirmResetPasswordCommand { get; protected set; }

		public async Task ConfirmResetPasswordAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				var cleanUsername = Username.ToLowerInvariant();
				await service.ConfirmPasswordResetAsync(cleanUsername, Password, VerificationCode);

				// These resets run only after the service call returns; clearing the code and
				// passwords also disables this command again through their callbacks.
				PasswordResetRequired = false;
				VerificationCode = string.Empty;
				Password = string.Empty;
				RepeatPassword = string.Empty;
			},
			ConfirmResetPasswordCommand);
		}

		public ICommand ChangePasswordCommand { get; protected set; }

		public async Task ChangePasswordAsync()
		{
			await LoadAsync(async (context, more, refresh) =>
			{
				ElnoRexService service = (Application.Current as App).Service;
				await service.ChangePasswordAsync(OldPassword, Password);

				// Clearing the three fields after success makes the change-password predicate
				// false again until new values are typed.
				OldPassword = string.Empty;
				Password = string.Empty;
				RepeatPassword = string.Empty;
			},
			ChangePasswordCommand);
		}

		public async Task RefreshUserAsync()
		{
			// For an anonymous user the method returns without calling the service; LoadAsync gets
			// no command here, unlike the command actions.
			if (IsNamedUser)
			{
				await LoadAsync(async (context, more, refresh) =>
				{
					ElnoRexService service = (Application.Current as App).Service;
					await service.RefreshUserAsync(false);
				});
			}
		}


		protected override void OnLoadFinished(object context, bool more, bool refresh)
		{
			// Contexts are compared by reference with the command objects passed to LoadAsync.
			// SaveProfileAsync also runs nested inside sign-up and confirm sign-up, so those paths
			// reach this branch with SaveProfileCommand as the context.
			if (context == LogInCommand || context == ConfirmSignUpCommand || context == SaveProfileCommand)
			{
				Password = string.Empty;
				RepeatPassword = string.Empty;
			}
			
			base.OnLoadFinished(context, more, refresh);
		}

		public override bool IsLoading
		{
			// Loading is reported while the service is not ready as well as whenever the base flag
			// is set; the setter only reaches the base flag, so IsLoading stays true before
			// readiness whatever is assigned.
			get { return !IsReady || base.IsLoading; }
			set { base.IsLoading = value; }
		}
	}
}
