/*
 * A song choice read from JSON: its song ID and title, plus an optional vote count and an optional
 * score, either of which may be absent.
 */
using Newtonsoft.Json;

namespace ElnoRex.Common.Models
{
    public class ChoiceModel
    {
        public ChoiceModel ()
        {
        }

        [JsonProperty("songId")]
        public string SongId
        {
            get;
            set;
        }

        [JsonProperty("title")]
        public string SongTitle
        {
            get;
            set;
        }

        [JsonProperty("voteCount")]
        public int? VoteCount
        {
            get;
            set;
        }

        [JsonProperty("score")]
        public double? Score
        {
            get;
            set;
        }

        [JsonIgnore]
        public double SafeScore
        {
            // Returns 0 when Score is null, so callers get a plain double with no null check.
            get { return Score.GetValueOrDefault(); }
        }
    }
}
