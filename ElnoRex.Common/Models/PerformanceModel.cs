/*
 * Holds one performance as read from and written to JSON, with read-only helpers that convert its
 * times to local time and test the voting window against the current UTC time. EventModel groups
 * these objects by the UTC date of StartDateTime and by StageName, and its ReplacePerformance
 * compares start, end and stage to decide whether an edited performance can stay in its group. The
 * path properties build request URLs from the signed-in user's "me" segment, the event id and the
 * performance id.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Rallania.Cloud.Net;

namespace ElnoRex.Common.Models
{
    /// <summary>
    /// A scheduled set within an event; times arrive as UTC and the Local properties convert them
    /// for display.
    /// </summary>
    public class PerformanceModel : BaseModel
    {
        public PerformanceModel ()
        {
        }

        [JsonProperty("eventId")]
        public string EventId
        {
            get;
            set;
        }

        [JsonProperty("performanceId")]
        public string PerformanceId
        {
            get;
            set;
        }

        [JsonProperty("performerId")]
        public string PerformerId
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

        [JsonProperty("performer")]
        public PerformerModel Performer
        {
            get;
            set;
        }

        [JsonProperty("description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// A change here, or a missing value, starts a new group in EventModel.AddPerformances when
        /// it differs from the previous performance's stage name.
        /// </summary>
        [JsonProperty("stageName")]
        public string StageName
        {
            get;
            set;
        }

        /// <summary>
        /// Grouping keys on this value's UTC Date, while the group header is formatted from
        /// LocalStartDateTime.
        /// </summary>
        [JsonProperty("startDateTime")]
        public DateTime StartDateTime
        {
            get;
            set;
        }

        [JsonProperty("endDateTime")]
        public DateTime EndDateTime
        {
            get;
            set;
        }

        [JsonProperty("votingStartDateTime")]
        public DateTime VotingStartDateTime
        {
            get;
            set;
        }

        [JsonProperty("votingEndDateTime")]
        public DateTime VotingEndDateTime
        {
            get;
            set;
        }

        [JsonProperty("banner")]
        public Uri BannerUrl
        {
            get;
            set;
        }

        [JsonProperty("website")]
        public string Website
        {
            get;
            set;
        }

        /// <summary>
        /// The JSON key "songs" maps onto this property.
        /// </summary>
        [JsonProperty("songs")]
        public IList<ChoiceModel> Choices
        {
            get;
            set;
        }

        [JsonIgnore]
        public DateTime LocalStartDateTime
        {
            get { return StartDateTime.ToLocalTime(); }
        }

        [JsonIgnore]
        public DateTime LocalEndDateTime
        {
            get { return EndDateTime.ToLocalTime(); }
        }

        [JsonIgnore]
        public DateTime LocalVotingStartDateTime
        {
            get { return VotingStartDateTime.ToLocalTime(); }
        }

        [JsonIgnore]
        public DateTime LocalVotingEndDateTime
        {
            get { return VotingEndDateTime.ToLocalTime(); }
        }

        [JsonIgnore]
        public bool HasStageName
        {
            // Whitespace-only stage names count as missing, which keeps such performances in
            // date-only groups.
            get { return !string.IsNullOrWhiteSpace(this.StageName); }
        }

        [JsonIgnore]
        public bool VotingFuture
        {
            // Both checks use UTC; voting that starts exactly now still counts as future, and
            // voting that ends exactly now is not yet passed.
            get { return (VotingStartDateTime >= DateTime.UtcNow); }
        }

        [JsonIgnore]
        public bool VotingPassed
        {
            // When both VotingFuture and VotingPassed are false, the current time lies after the
            // voting start and at or before the voting end, so voting is open.
            get { return (VotingEndDateTime < DateTime.UtcNow); }
        }

        public override string ResourceId
        {
            get
            {
                // EventModel passes its own ResourceId, the EventId, as the event segment when
                // loading performances; this value is the performance's own id.
                return this.PerformanceId;
            }
        }

        public override string CollectionRequestPath
        {
            get
            {
                return "/users/{0}/events/{1}/performances";
            }
        }

        public override IList<string> GetCollectionRequestPathParameters ()
        {
            var collectionRequestPathParameters = new List<string>();

            // Performances are always listed through the current user's path.
            collectionRequestPathParameters.Add("me");
            // Order matters: "me" fills {0} and EventId fills {1} in CollectionRequestPath.
            collectionRequestPathParameters.Add(this.EventId);

            return collectionRequestPathParameters;
        }

        public override string ResourceRequestPath
        {
            get
            {
                return "/users/{0}/events/{1}/performances/{2}";
            }
        }
    }
}
