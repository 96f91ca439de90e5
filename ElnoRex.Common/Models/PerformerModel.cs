/*
 * Describes a performer read from JSON: its name, description, banner link and website. Its
 * ResourceId is the PerformerId value.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElnoRex.Common.Models
{
    public class PerformerModel : BaseModel
    {
        public PerformerModel ()
        {
        }

        [JsonProperty("performerId")]
        public string PerformerId
        {
            get;
            set;
        }

        public override string ResourceId
        {
            get
            {
                // Uses the performer's own ID, with none of the "me" mapping that users get.
                return this.PerformerId;
            }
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

    }
}
