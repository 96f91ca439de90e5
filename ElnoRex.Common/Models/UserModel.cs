/*
 * Represents a user read from JSON and keeps the current user in a static Me instance.
 * GetResourceIdForUserId turns the current user's ID into "me" for request paths, and every user's
 * ResourceId goes through it. SaveCurrentUserAsync and FetchCurrentUserAsync update Me only when
 * their call returns a user. ResetCurrentUser replaces Me with an empty instance.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElnoRex.Common.Models
{
    public class UserModel : BaseModel
    {
        public UserModel ()
        {
        }

        [JsonProperty("userId")]
        public string UserId
        {
            get;
            set;
        }

        [JsonProperty("username")]
        public string Username
        {
            get;
            set;
        }

        [JsonProperty("email")]
        public string Email
        {
            get;
            set;
        }

        [JsonProperty("pendingEmail")]
        public string PendingEmail
        {
            get;
            set;
        }

        [JsonProperty("nickname")]
        public string Nickname
        {
            get;
            set;
        }

        [JsonProperty("firstName")]
        public string FirstName
        {
            get;
            set;
        }

        [JsonProperty("lastName")]
        public string LastName
        {
            get;
            set;
        }

        [JsonProperty("platformCoins")]
        public int PlatformCoins
        {
            get;
            set;
        }

        [JsonProperty("offlineCoins")]
        public int OfflineCoins
        {
            get;
            set;
        }

        [JsonIgnore]
        public int Coins
        {
            // Platform coins plus offline coins; e.g. 10 and 3 give 13.
            get {  return PlatformCoins + OfflineCoins; }
        }

        #region Singleton methods

        /// <summary>
        /// Gets or sets the current user.
        /// </summary>
        /// <value>The current user.</value>
        private static UserModel _me = new UserModel();

        /// <summary>
        /// Starts as an empty UserModel rather than null, so GetResourceIdForUserId can read
        /// Me.UserId before anything is fetched.
        /// </summary>
        public static UserModel Me
        {
            get { return _me; }
            set { _me = value; }
        }

        public static string GetResourceIdForUserId (string userId)
        {
            // Uses string equality, so two null IDs also match; while Me is empty, a user whose
            // UserId is null maps to "me".
            return (UserModel.Me.UserId == userId) ? "me" : userId;
        }

        [JsonIgnore]
        public override string ResourceId
        {
            get
            {
                // For Me itself this always yields "me", since its UserId is compared with itself.
                return GetResourceIdForUserId(this.UserId);
            }
        }

        #endregion

        public override string CollectionRequestPath
        {
            get
            {
                return "/users";
            }
        }

        public override string ResourceRequestPath
        {
            get
            {
                return "/users/{0}";
            }
        }

        #region Client services

        public static async Task<UserModel> SaveCurrentUserAsync (UserModel user)
        {
            // A null result leaves Me as it was, and the caller still receives null.
            UserModel savedUser = await user.SaveAsync<UserModel>();

            if (null != savedUser)
            {
                UserModel.Me = savedUser;
            }

            return savedUser;
        }

        public static async Task<UserModel> FetchCurrentUserAsync ()
        {
            // Calls FetchAsync on the current Me, whose ResourceId is "me"; a null result leaves
            // Me unchanged and is returned to the caller.
            UserModel fetchedUser = await _me.FetchAsync<UserModel>();

            if (null != fetchedUser)
            {
                UserModel.Me = fetchedUser;
            }

            return fetchedUser;
        }

        public static void ResetCurrentUser ()
        {
            // A fresh instance with null fields, so later GetResourceIdForUserId calls compare
            // against a null UserId.
            UserModel.Me = new UserModel();
        }

        #endregion
    }
}
