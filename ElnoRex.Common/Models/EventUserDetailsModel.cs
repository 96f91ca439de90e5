/*
 * Holds one user's details for one event, such as coin balances and vote count, read from JSON,
 * and supplies the values for its request path. The user segment of that path goes through
 * UserModel.GetResourceIdForUserId, so the current user is addressed as "me".
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Rallania.Forms.ObjectModel;

namespace ElnoRex.Common.Models
{
    public class EventUserDetailsModel : BaseModel
    {
        public EventUserDetailsModel ()
        {
        }

        /// <summary>
        /// Sets the two IDs that GetResourceRequestPathParameters uses to fill the request path.
        /// </summary>
        public EventUserDetailsModel (string userId, string eventId)
        {
            this.UserId = userId;
            this.EventId = eventId;
        }

        [JsonProperty("userId")]
        public string UserId
        {
            get;
            set;
        }

        [JsonProperty("eventId")]
        public string EventId
        {
            get;
            set;
        }

        [JsonProperty("event")]
        public EventModel Event
        {
            get;
            set;
        }

        [JsonProperty("user")]
        public UserModel User
        {
            get;
            set;
        }

        [JsonProperty("eventBonusCoins")]
        public int EventBonusCoins
        {
            get;
            set;
        }

        [JsonProperty("eventCoins")]
        public int EventCoins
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

        [JsonProperty("voteCount")]
        public int VoteCount
        {
            get;
            set;
        }

        [JsonIgnore]
        public int Coins
        {
            // Sums only platform and offline coins; EventCoins and EventBonusCoins are left out.
            get {  return PlatformCoins + OfflineCoins; }
        }

        public override string ResourceId
        {
            get
            {
                return this.EventId;
            }
        }

        /// <summary>
        /// Fills the two placeholders of ResourceRequestPath in order. For the current user and
        /// event "abc" the path is "/users/me/events/abc/details"; for another user "u1" it is
        /// "/users/u1/events/abc/details".
        /// </summary>
        public override IList<string> GetResourceRequestPathParameters ()
        {
            var resourceRequestPathParameters = new List<string>();

            resourceRequestPathParameters.Add(UserModel.GetResourceIdForUserId(this.UserId));
            resourceRequestPathParameters.Add(this.EventId);

            return resourceRequestPathParameters;
        }

        public override string ResourceRequestPath
        {
            get
            {
                return "/users/{0}/events/{1}/details";
            }
        }
    }
}
