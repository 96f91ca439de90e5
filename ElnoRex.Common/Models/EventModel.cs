/*
 * Represents an event read from JSON and keeps its performances as display groups, each a run of
 * performances that share a start date and a stage. LoadPerformancesAsync fetches one page of
 * performances through the app's shared cloud client. On a fresh load it rebuilds the groups with
 * ReplacePerformances; otherwise it appends with AddPerformances. It then returns the next-page
 * link for the caller to pass back in. ReplacePerformance swaps a single item in place and reports
 * whether its grouping values stayed the same. The collection request path uses "me" as its user
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Rallania.Forms.ObjectModel;
using Rallania.Cloud.Net;

namespace ElnoRex.Common.Models
{
    public class EventModel : BaseModel
    {
        public EventModel ()
        {
            // The collection is created here and GroupedPerformances has only a protected setter,
            // so the add and replace methods below can use it without a null check.
            GroupedPerformances = new ObservableBulkCollection<ObservableGroupCollection<PerformanceModel>>();
        }

        [JsonProperty("eventId")]
        public string EventId
        {
            get;
            set;
        }

        [JsonProperty("name")]
        public string Name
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

        [JsonProperty("venueName")]
        public string VenueName
        {
            get;
            set;
        }

        [JsonProperty("joinCode")]
        public string JoinCode
        {
            get;
            set;
        }

        [JsonProperty("maxVoteCount")]
        public int MaxVoteCount
        {
            get;
            set;
        }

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

        [JsonIgnore]
        public DateTime LocalStartDateTime
        {
            // Converts the stored value to local time for display; the day checks and grouping
            // keys in this class use the stored values instead.
            get { return StartDateTime.ToLocalTime(); }
        }

        [JsonIgnore]
        public DateTime LocalEndDateTime
        {
            get { return EndDateTime.ToLocalTime(); }
        }

        [JsonIgnore]
        public bool IsSingleDayEvent
        {
            // Compares the stored dates, not local ones; e.g. 23:00 on one date to 01:00 on the
            // next counts as multi-day.
            get { return StartDateTime.Date == EndDateTime.Date; }
        }

        [JsonIgnore]
        public bool IsMultiDayEvent
        {
            get { return !IsSingleDayEvent; }
        }

        private ObservableBulkCollection<ObservableGroupCollection<PerformanceModel>> groupedPerformances;

        [JsonIgnore]
        public ObservableBulkCollection<ObservableGroupCollection<PerformanceModel>> GroupedPerformances
        {
            get { return this.groupedPerformances; }
            protected set { this.groupedPerformances = value; }
        }

        /// <summary>
        /// Fetches one page of performances. A null startPageUri means a fresh load: the first
        /// request is built from the event's ResourceId with limit as a query parameter, and its
        /// results replace all groups. A non-null startPageUri is requested as given, and its
        /// results are appended. Returns the response's next-page link, which the caller passes
        /// back in to load the following page.
        /// </summary>
        public async Task<Uri> LoadPerformancesAsync (Uri startPageUri, int limit)
        {
            try
            {
                CloudHttpClient client = ((App)App.Current).Service.CloudHttpClient;
                Uri nextPageUri = startPageUri;

                do
                {
                    CloudHttpClientJsonRequest request = null;

                    // After a skipped empty page, nextPageUri holds the server's next link, so the
                    // next pass follows it directly instead of rebuilding the query.
                    if (null != nextPageUri)
                    {
                        request = new CloudHttpClientJsonRequest(nextPageUri)
                        {
                            HttpMethod = HttpMethod.Get
                        };
                    }
                    else
                    {
                        var queryStringParameters = new Dictionary<string, string>()
                        {
                            { "limit", limit.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                        };
                        request = new CloudHttpClientJsonRequest()
                        {
                            HttpMethod = HttpMethod.Get,
                            Path = "/users/me/events/{0}/performances",
                            PathParameters = new List<string>() { this.ResourceId },
                            QueryStringParameters = queryStringParameters
                        };
                    }

                    CloudHttpClientJsonResponse<IList<PerformanceModel>> response = await client.ExecuteRequestAsync<CloudHttpClientJsonResponse<IList<PerformanceModel>>>(request);

                    // Read before the data check so that an empty page can still be skipped.
                    nextPageUri = response.GetLinkWithType(LinkRelationType.Next);

                    // Handle special case: if we still have a next link but not data, jump back to the top for another round-trip
                    if (null != nextPageUri && (null == response.Data || response.Data.Count == 0))
                    {
                        // In a do-while loop, continue jumps to the loop condition, which is true
                        // here because nextPageUri is non-null, so the next page is requested.
                        // startPageUri is unchanged, so a fresh load that skipped empty pages
                        // still replaces the groups rather than appending.
                        continue;
                    }

                    // Replace the performances in the UI if needed
                    if (null == startPageUri)
                    {
                        ReplacePerformances(response.Data);
                    }
                    // Otherwise, add them
                    else
                    {
                        AddPerformances(response.Data);
                    }

                    // Every pass that gets past the empty-page check returns here, so each call
                    // applies at most one page.
                    return nextPageUri;
                }
                while (null != nextPageUri);

                return null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Appends performances, starting a new group whenever the stored start date or the stage
        /// name differs from the previous performance. Input is expected in date and stage order;
        /// e.g. A (day 1, Main), B (day 1, Main) and C (day 1, Tent) give groups [A, B] and [C].
        /// Because the state is seeded from the last existing group, a following page continues
        /// that group when its first item matches.
        /// </summary>
        public void AddPerformances (IList<PerformanceModel> performances)
        {
            ObservableGroupCollection<PerformanceModel> group = null;
            PerformanceModel lastPerformance = null;

            // Seed the group and performance with the last group in the collection, if one exists
            if (this.groupedPerformances.Count > 0)
            {
                group = this.groupedPerformances.Last();

                // And sometimes there's a trailing empty group
                if (null != group && group.Count > 0)
                {
                    // If the last group is empty, lastPerformance stays null, so the first
                    // incoming performance starts a new group and the empty one stays in place.
                    lastPerformance = group.Last();
                }
            }

            foreach (var performance in performances)
            {
                // Add a new group (unless we have one already with the day we need)
                if (null == lastPerformance || lastPerformance.StartDateTime.Date != performance.StartDateTime.Date || lastPerformance.StageName != performance.StageName)
                {
                    if (performance.HasStageName)
                    {
                        // The heading is the local date as a two-digit day, the full month name in
                        // the current culture and a four-digit year, e.g. "05 March 2021", with
                        // the stage name passed as a second value.
                        group = new ObservableGroupCollection<PerformanceModel>(string.Format("{0:dd MMMM yyyy}", performance.LocalStartDateTime), performance.StageName);
                    }
                    // Sometimes we don't have a stage name
                    else
                    {
                        group = new ObservableGroupCollection<PerformanceModel>(string.Format("{0:dd MMMM yyyy}", performance.LocalStartDateTime));
                    }

                    this.groupedPerformances.Add(group);
                }

                // Add the performance to the appropriate group
                group.Add(performance);
                // Tracked so that the next item is compared with this one rather than with the
                // group's first item.
                lastPerformance = performance;
            }
        }

        public void ReplacePerformances (IList<PerformanceModel> performances)
        {
            // Clearing first makes the groups hold only the given performances.
            this.groupedPerformances.Clear();
            AddPerformances(performances);
        }

        /// <summary>
        /// Replaces the first match that IndexOf finds in any group. Returns true only when the
        /// item was found and its start time, end time and stage name are all unchanged. Returns
        /// false when it is not found or when any of those changed, since the new item still sits
        /// in the group chosen by the old values.
        /// </summary>
        public bool ReplacePerformance (PerformanceModel oldPerformance, PerformanceModel newPerformance)
        {
            foreach (var groupedPerformance in this.groupedPerformances)
            {
                int oldPerformanceIndex = groupedPerformance.IndexOf(oldPerformance);

                if (oldPerformanceIndex >= 0)
                {
                    groupedPerformance[oldPerformanceIndex] = newPerformance;

                    // Return whether or not ALL of the times and stage name stayed the same
                    return (oldPerformance.StartDateTime == newPerformance.StartDateTime &&
                            oldPerformance.EndDateTime == newPerformance.EndDateTime &&
                            oldPerformance.StageName == newPerformance.StageName);
                }
            }

            return false;
        }

        public override string ResourceId
        {
            get
            {
                return this.EventId;
            }
        }

        public override string CollectionRequestPath
        {
            get
            {
                return "/users/{0}/events";
            }
        }

        public override IList<string> GetCollectionRequestPathParameters ()
        {
            var collectionRequestPathParameters = new List<string>();

            // Fills the {0} of "/users/{0}/events", giving "/users/me/events".
            collectionRequestPathParameters.Add("me");

            return collectionRequestPathParameters;
        }

        public override string ResourceRequestPath
        {
            get
            {
                return "/users/{0}/events/{1}";
            }
        }
    }
}
