using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Rallania.Cloud.Auth;
using Rallania.Cloud.Auth.Exceptions;
using Rallania.Cloud.Net;
using Rallania.Forms.ObjectModel;
using Rallania.Purchases.Models;
 using System.Net.Http;
using Newtonsoft.Json;
using ElnoRex.Common.Constants;
using ElnoRex.Common.Models;
using Xamarin.Forms;

namespace ElnoRex.Common.Service
{
	/// <summary>
	/// The Obnolia Your Music service.
	/// </summary>
	public class ElnoRexService
	{
		private bool _isReady;
		private HttpClient _httpClient;
		private AuthenticationService _authenticationService;
		private CloudHttpClient _cloudHttpClient;
		private UserModel _currentUser;
		private EventModel _currentEventModel;
		private EventUserDetailsModel _currentEventUserDetailsModel;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is ready.
		/// </summary>
		/// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
		public bool IsReady
		{
			get
			{
				return this._isReady;
			}

			set
			{
				// Listeners are notified only when the value actually changes, so setting the same
				// value twice sends one message.
				if (this._isReady != value)
				{
					this._isReady = value;
					MessagingCenter.Send(this, "IsReady", this._isReady);
				}
			}
		}

		/// <summary>
		/// Gets or sets the current user.
		/// </summary>
		/// <value>The current user.</value>
		public UserModel CurrentUser
		{
			get
			{
				return this._currentUser;
			}

			set
			{
				if (this._currentUser != value)
				{
					// Navigation is skipped only when one signed-in user replaces another, for
					// example after a profile save. Login (null to a user) and logout (a user to
					// null) both navigate.
					var wasLoggedIn = this._currentUser != null && value != null;
					this._currentUser = value;
					// The message is sent before navigation, so the next page sees the new user
					// when it subscribes.
					MessagingCenter.Send(this, "CurrentUser", this._currentUser);
					if (!wasLoggedIn)
					{
						App.NavigateTo();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the event model for the current user.
		/// </summary>
		/// <value>The event model.</value>
		public EventModel CurrentEventModel
		{
			get
			{
				return this._currentEventModel;
			}

			protected set
			{
				this._currentEventModel = value;
				MessagingCenter.Send(this, "CurrentEventModel", this._currentEventModel);
			}
		}

		/// <summary>
		/// Gets or sets the event user details for the current user.
		/// </summary>
		/// <value>The user details.</value>
		public EventUserDetailsModel CurrentEventUserDetailsModel
		{
			get
			{
				return this._currentEventUserDetailsModel;
			}

			protected set
			{
				this._currentEventUserDetailsModel = value;
				MessagingCenter.Send(this, "CurrentEventUserDetailsModel", this._currentEventUserDetailsModel);
			}
		}

		/// <summary>
		/// Gets the current user's votes.
		/// </summary>
		/// <value>The votes.</value>
		public ObservableBulkCollection<VoteModel> CurrentUserVotes { get; protected set; }

		/// <summary>
		/// Gets the cloud HTTP client.
		/// </summary>
		/// <value>The cloud HTTP client.</value>
		public CloudHttpClient CloudHttpClient
		{
			get { return this._cloudHttpClient; }
		}

		protected TaskCompletionSource<bool> _restoreLoginTCS;
		protected TaskCompletionSource<UserModel> _refreshUserTCS;

		/// <summary>
		/// Initializes a new instance of the <see cref="ElnoRex.Common.Service.ElnoRexService"/> class.
		/// </summary>
		/// <param name="credentialStore">Credential store.</param>
		public ElnoRexService(ICredentialStore credentialStore)
		{
			this._httpClient = new HttpClient();
			this._authenticationService = new AuthenticationService(ElnoRexEnvironment.CloudConfiguration, credentialStore);
			this._cloudHttpClient = new CloudHttpClient(ElnoRexEnvironment.CloudConfiguration, this._authenticationService, this._httpClient);
			// This one collection instance lives for the whole service. Paging and logout only
			// change its contents.
			this.CurrentUserVotes = new ObservableBulkCollection<VoteModel>();
		}

		/// <summary>
		/// Restore the login.
		/// </summary>
		/// <returns>The login has been restored?</returns>
		public async Task<bool> RestoreLoginAsync()
		{
			var isLoggedIn = false;

			// A request already in flight is shared, so callers that arrive meanwhile await the
			// same result instead of starting a second restore. After a result is set, the field
			// keeps that completion source, so every later call returns the stored result without
			// asking the authentication service again. Only the general failure path clears it,
			// which lets the next call try again.
			var tcs = this._restoreLoginTCS;
			if (tcs == null)
			{
				this._restoreLoginTCS = tcs = new TaskCompletionSource<bool>();
				try
				{
					await this._authenticationService.RestoreLoginAsync();
					isLoggedIn = true;
					tcs.SetResult(isLoggedIn);
				}
				catch (InvalidUserException)
				{
					isLoggedIn = true;
					tcs.SetResult(isLoggedIn);
				}
				catch (InvalidSessionException)
				{
					isLoggedIn = true;
					tcs.SetResult(isLoggedIn);
				}
				catch (UnconfirmedUserException)
				{
					isLoggedIn = true;
					this.CurrentUser = null;
					tcs.SetResult(isLoggedIn);
				}
				catch (Exception exception)
				{
					isLoggedIn = false;
					// The field is cleared before the exception is set on the source, so a caller
					// that comes in after this point starts a fresh attempt rather than getting
					// the stored failure.
					this._restoreLoginTCS = null;
					tcs.SetException(exception);
					throw exception;
				}
			}
			else
			{
				isLoggedIn = await tcs.Task;
			}

			return isLoggedIn;
		}

		/// <summary>
		/// Refreshes the user's current model.
		/// </summary>
		public async Task RefreshUserAsync(bool migrateIfNeeded = false)
		{
			// Only concurrent calls share a refresh. The field is cleared on both success and
			// failure, so each later call fetches the user model again.
			var tcs = this._refreshUserTCS;
			if (tcs == null)
			{
				this._refreshUserTCS = tcs = new TaskCompletionSource<UserModel>();
				try
				{
					await this.RestoreLoginAsync();
					// Load user model if already signed in
					if (this._authenticationService.CurrentUser != null)
					{
						this.CurrentUser = await UserModel.FetchCurrentUserAsync();
					}
					// The field is cleared before the result is published. A continuation that
					// runs inside SetResult and calls this method again therefore starts a new
					// refresh instead of awaiting a source that is already completed.
					this._refreshUserTCS = null;
					tcs.SetResult(this.CurrentUser);
					// IsReady is raised only after the user is published, so listeners that read
					// CurrentUser see the loaded model. Nothing in this class sets it back to
					// false.
					this.IsReady = true;
				}
				catch (Exception exception)
				{
					this._refreshUserTCS = null;
					tcs.SetException(exception);
					throw;
				}
			}
			else
			{
				await tcs.Task;
			}
		}

		/// <summary>
		/// Load the current event user details asynchronously.
		/// </summary>
		/// <returns>The load event user details async.</returns>
		public async Task<EventUserDetailsModel> LoadEventUserDetailsAsync()
		{
			EventUserDetailsModel result = null;
			// Without a signed-in user and a joined event, this returns null and makes no request.
			if (this.CurrentUser != null && this.CurrentEventModel != null)
			{
				var userId = this.CurrentUser.UserId;
				var eventId = this.CurrentEventModel.EventId;
				var eventUserDetailsModel = this.CurrentEventUserDetailsModel;
				// The cached details are reused only if they belong to the same user and event.
				// Otherwise a new model is built for the current pair, so details from a previous
				// event or user never leak into this one.
				if (eventUserDetailsModel == null ||
					eventUserDetailsModel.UserId != userId ||
					eventUserDetailsModel.EventId != eventId)
				{
					eventUserDetailsModel = new EventUserDetailsModel(userId, eventId);
				}

				this.CurrentEventUserDetailsModel = await eventUserDetailsModel.FetchAsync<EventUserDetailsModel>();

				result = this.CurrentEventUserDetailsModel;
			}

			return result;
		}

		/// <summary>
		/// Login with the specified username and password.
		/// </summary>
		/// <returns>The login.</returns>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		public async Task LogInAsync(string username, string password)
		{
			await this._authenticationService.LoginAsync(username, password);
			await this.RefreshUserAsync();
		}

		/// <summary>
		/// Logs out.
		/// </summary>
		/// <returns>The out.</returns>
		public void LogOut()
		{
			this._authenticationService.Logout();
			// The shared user state is reset before CurrentUser is set to null. Listeners of the
			// resulting message and the navigation then find no cached user.
			UserModel.ResetCurrentUser();
			this.CurrentUser = null;
			this.CurrentEventModel = null;
			this.CurrentEventUserDetailsModel = null;
			// The existing collection is cleared rather than replaced, so views bound to it stay
			// attached.
			this.CurrentUserVotes.Clear();
		}

		/// <summary>
		/// Loads the product configuration, including bonus vote levels, asynchronously.
		/// </summary>
		/// <returns>The bonus votes dictionary.</returns>
		public async Task<IDictionary<string, object>> LoadProductBonusVotesAsync()
		{
			var request = new CloudHttpClientEmptyRequest();
			// This is a GET request with no body, so an empty request type is used.
			request.HttpMethod = HttpMethod.Get;
			request.Path = "/configs/products";

			var response =
				await
				this._cloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<Dictionary<string, object>>>(request);

			// The configuration is returned as a loose dictionary, so callers must read the bonus
			// vote levels by key.
			return response.Data;
		}

		/// <summary>
		/// Registers the purchase asynchronously.
		/// </summary>
		/// <returns>The purchase async.</returns>
		/// <param name="purchase">Purchase.</param>
		public async Task RegisterPurchaseAsync(PurchaseModel purchase)
		{
			var productId = purchase.ProductId;
			var purchasedAt = purchase.PurchaseDateTime;
			var token = purchase.Token;
			var transactionId = purchase.TransactionId;

			var request = new CloudHttpClientJsonRequest();
			request.HttpMethod = HttpMethod.Post;
			request.Path = "/users/me/purchases";

			var data = new Dictionary<string, object>()
			{
				{ "productId", productId },
				{ "purchasedAt", purchasedAt },
				{ "token", token },
				{ "transactionId", transactionId },
			};
			await request.ConsumeDataAsync(data);

			await this._cloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<Dictionary<string, object>>>(request);

			// The purchase changes the user's bonus votes for the event, so the details are
			// reloaded afterwards. If no event is joined, no reload happens.
			await this.LoadEventUserDetailsAsync();
		}

		/// <summary>
		/// Sign up with the specified username and password.
		/// </summary>
		/// <returns>The up.</returns>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		public async Task<ICloudUser> SignUpAsync(string username, string password)
		{
			return await this._authenticationService.SignUpAsync(username, password);
		}

		/// <summary>
		/// Confirm a signup.
		/// </summary>
		/// <returns>The sign up async.</returns>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		/// <param name="verificationCode">Verification code.</param>
		public async Task ConfirmSignUpAsync(string username, string password, string verificationCode)
		{
			// The login runs after confirmation, so the user ends up signed in. This does not
			// refresh CurrentUser.
			await this._authenticationService.ConfirmSignupAsync(verificationCode);
			await this._authenticationService.LoginAsync(username, password);
		}

		/// <summary>
		/// Re-send the confirmation code.
		/// </summary>
		/// <returns>The sign up async.</returns>
		public Task ResendConfirmationCodeAsync()
		{
			return this._authenticationService.ResendConfirmationCodeAsync();
		}

		/// <summary>
		/// Request a password reset.
		/// </summary>
		/// <returns>The password request async.</returns>
		/// <param name="username">Username.</param>
		public Task RequestPasswordResetAsync(string username)
		{
			return this._authenticationService.RequestPasswordResetAsync(username);
		}

		/// <summary>
		/// Confirm a password reset asynchronously.
		/// </summary>
		/// <returns>The reset password async.</returns>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		/// <param name="verificationCode">Verification code.</param>
		public Task ConfirmPasswordResetAsync(string username, string password, string verificationCode)
		{
			return this._authenticationService.ConfirmPasswordResetAsync(username, password, verificationCode);
		}

		/// <summary>
		/// Change the password asynchronously.
		/// </summary>
		/// <returns>The reset password async.</returns>
		/// <param name="oldPassword">Password.</param>
		/// <param name="newPassword">Verification code.</param>
		public Task ChangePasswordAsync(string oldPassword, string newPassword)
		{
			return this._authenticationService.ChangePasswordAsync(oldPassword, newPassword);
		}

		/// <summary>
		/// Save the user's profile asynchronously.
		/// </summary>
		/// <returns>The profile async.</returns>
		/// <param name="user">User.</param>
		public async Task SaveProfileAsync(UserModel user)
		{
			this.CurrentUser = await UserModel.SaveCurrentUserAsync(user);
		}

		/// <summary>
		/// Joins the current user to an event asynchronously.
		/// </summary>
		/// <returns>The event async.</returns>
		/// <param name="joinCode">Join code.</param>
		public async Task<EventModel> JoinEventAsync(string joinCode)
		{
			var request = new CloudHttpClientJsonRequest();
			request.HttpMethod = HttpMethod.Post;
			request.Path = "/users/me/events/join";

			var data = new Dictionary<string, string>()
			{
				{ "joinCode", joinCode },
			};
			await request.ConsumeDataAsync(data);

			var response = await this._cloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<EventModel>>(request);

			// The event details are not cleared here. LoadEventUserDetailsAsync notices the
			// changed event id and fetches details for the new event.
			this.CurrentEventModel = response.Data;

			return this.CurrentEventModel;
		}

		/// <summary>
		/// Leaves the event.
		/// </summary>
		public void LeaveEvent()
		{
			this.CurrentEventModel = null;
			this.CurrentEventUserDetailsModel = null;
		}

		/// <summary>
		/// Registers a vote for a performance asynchronously.
		/// </summary>
		/// <returns>The vote async.</returns>
		/// <param name="performance">Performance.</param>
		/// <param name="choice">Choice.</param>
		/// <param name="voteCount">Vote count.</param>
		public async Task RegisterVoteAsync(PerformanceModel performance, ChoiceModel choice, int voteCount)
		{
			var eventId = performance.EventId;
			var performanceId = performance.PerformanceId;
			var songId = choice.SongId;

			var request = new CloudHttpClientJsonRequest();
			request.HttpMethod = HttpMethod.Post;
			request.Path = "/users/me/votes";

			var data = new Dictionary<string, object>()
			{
				{ "eventId", eventId },
				{ "performanceId", performanceId },
				{ "songId", songId },
				{ "voteCount", voteCount },
			};
			await request.ConsumeDataAsync(data);

			await this._cloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<VoteModel>>(request);
		}

		/// <summary>
		/// Loads the current user's votes async.
		/// </summary>
		/// <returns>The votes async.</returns>
        /// <param name="startPageUri">An optional URI for the start page.  If null, the first page will be loaded.</param>
        /// <param name="limit">The desired page size.  The servier side might ignore this.</param>
        public async Task<Uri> LoadVotesAsync(Uri startPageUri, int limit)
		{
            var pageUri = startPageUri;
		    do
            {
				var request = default(CloudHttpClientJsonRequest);
                // A page URI from the server is used exactly as given, so the limit applies only
                // when the first page is requested.
                if (null != pageUri)
                {
					request = new CloudHttpClientJsonRequest(pageUri);
                    request.HttpMethod = HttpMethod.Get;
                }
                else
                {
                    var queryStringParameters = new Dictionary<string, string>();
                    // Invariant formatting keeps the number in plain digits whatever the device
                    // culture is.
                    queryStringParameters["limit"] = limit.ToString(CultureInfo.InvariantCulture);
                    request = new CloudHttpClientJsonRequest();
                    request.HttpMethod = HttpMethod.Get;
                    request.Path = "/users/me/votes";
                    request.QueryStringParameters = queryStringParameters;
                }

                var response = await this.CloudHttpClient.ExecuteRequestAsync<CloudHttpClientJsonResponse<IList<VoteModel>>>(request);

                pageUri = response.GetLinkWithType(LinkRelationType.Next);
                // A page with no items but with a next link is skipped and the following page is
                // fetched. An empty last page (one with no next link) falls through, so the method
                // still returns.
                if (null != pageUri && (null == response.Data || response.Data.Count == 0))
                {
                    continue;
                }
                // A call with no start page replaces the whole list. A call that continues from a
                // URI appends to the list, so the caller must pass back the URI this method
                // returned in order to get the next page.
                if (null == startPageUri)
                {
                    this.CurrentUserVotes.ReplaceRange(response.Data);
                }
                else
                {
                    this.CurrentUserVotes.AddRange(response.Data);
                }
                // A null result means the server sent no next link and there are no more pages.
                return pageUri;
            } while (true);
		}

		/// <summary>
		/// Gets exception info as a string and bool.
		/// </summary>
		/// <returns>The exception info.</returns>
		/// <param name="exception">Exception.</param>
		internal Tuple<string, bool> GetExceptionInfo(Exception exception)
		{
			// The checks run in order and the first type that matches wins. Only an invalid
			// session asks the caller to clear stored credentials.
			var clearCredentials = false;

			var webException = exception as WebException;
			if (webException != null)
			{
				// A web failure yields a code that includes its status, for example
				// "web:status:Timeout".
				var result = "web:status:" + webException.Status;
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var cloudHttpClientException = exception as CloudHttpClientRequestException;
			if (cloudHttpClientException != null)
			{
				// An HTTP failure yields a code that includes its status code, for example
				// "cloud:net:" followed by the status code.
				var result = "cloud:net:" + cloudHttpClientException.StatusCode;
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var confirmedUserException = exception as ConfirmedUserException;
			if (confirmedUserException != null)
			{
				var result = "cloud:auth:ConfirmedUser";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var expiredVerificationCodeException = exception as ExpiredVerificationCodeException;
			if (expiredVerificationCodeException != null)
			{
				var result = "cloud:auth:ExpiredVerificationCode";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var invalidSessionException = exception as InvalidSessionException;
			if (invalidSessionException != null)
			{
				var result = "cloud:auth:InvalidSession";
				// An invalid session means the saved login can no longer be used, so the caller is
				// told to drop it.
				clearCredentials = true;
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var invalidUserException = exception as InvalidUserException;
			if (invalidUserException != null)
			{
				var result = "cloud:auth:InvalidUser";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var invalidUsernamePasswordException = exception as InvalidUsernamePasswordException;
			if (invalidUsernamePasswordException != null)
			{
				var result = "cloud:auth:InvalidUsernamePassword";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var invalidVerificationCodeException = exception as InvalidVerificationCodeException;
			if (invalidVerificationCodeException != null)
			{
				var result = "cloud:auth:InvalidVerificationCode";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var passwordPolicyException = exception as PasswordPolicyException;
			if (passwordPolicyException != null)
			{
				var result = "cloud:auth:PasswordPolicy";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var invalidPasswordException = exception as InvalidPasswordException;
			if (invalidPasswordException != null)
			{
				var result = "cloud:auth:InvalidPassword";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var passwordResetRequiredException = exception as PasswordResetRequiredException;
			if (passwordResetRequiredException != null)
			{
				var result = "cloud:auth:PasswordResetRequired";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var limitExceededException = exception as LimitExceededException;
			if (limitExceededException != null)
			{
				var result = "cloud:auth:LimitExceeded";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var unconfirmedUserException = exception as UnconfirmedUserException;
			if (unconfirmedUserException != null)
			{
				var result = "cloud:auth:UnconfirmedUser";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			var userExistsException = exception as UserExistsException;
			if (userExistsException != null)
			{
				var result = "cloud:auth:UserExists";
				return new Tuple<string, bool>(result, clearCredentials);
			}

			// For an exception type not listed here, the code is null and credentials are kept.
			return new Tuple<string, bool>(null, clearCredentials);
		}
	}
}
