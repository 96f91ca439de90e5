/*
 * Describes a vote read from JSON, with its user, event, performer, song and vote count, and
 * builds a display summary from the names. The summary is computed once and cached, so later
 * changes to the name properties do not show in it.
 */
using System.Text;
using Newtonsoft.Json;

namespace ElnoRex.Common.Models
{
    public class VoteModel : BaseModel
    {
        public VoteModel ()
        {
        }

        [JsonProperty("userId")]
        public string UserId
        {
            get;
            set;
        }

        [JsonProperty("eventName")]
        public string EventName
        {
            get;
            set;
        }

        [JsonProperty("performerName")]
        public string PerformerName
        {
            get;
            set;
        }

        [JsonProperty("songTitle")]
        public string SongTitle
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

        /// <summary>
        /// Cache for Summary; null means it has not been built yet.
        /// </summary>
        string _summary;

        [JsonIgnore]
        public string Summary
        {
            get
            {
                // A built summary is never null, even when it is empty, so this block runs only
                // once per instance.
                if (null == _summary)
                {
                    var summaryBuilder = new StringBuilder();

                    if (null != EventName)
                    {
                        summaryBuilder.Append(EventName);
                    }

                    if (null != PerformerName)
                    {
                        // The separator goes in only when text comes before it; e.g. EventName
                        // "Fest", PerformerName null and SongTitle "Hit" give "Fest, Hit". An
                        // empty EventName adds no text, so no separator follows it.
                        if (summaryBuilder.Length > 0)
                        {
                            summaryBuilder.Append(", ");
                        }

                        summaryBuilder.Append(PerformerName);
                    }

                    if (null != SongTitle)
                    {
                        if (summaryBuilder.Length > 0)
                        {
                            summaryBuilder.Append(", ");
                        }

                        summaryBuilder.Append(SongTitle);
                    }

                    _summary = summaryBuilder.ToString();
                }

                return _summary;
            }
        }
    }
}
