/*
 * JSON model of a Drive parent link. The requests here set only Id. ETag has no JsonProperty name,
 * so it is matched by its property name.
 */
using System;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class ParentReference
    {
        public string ETag { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isRoot")]
        public Nullable<bool> IsRoot { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("parentLink")]
        public string ParentLink { get; set; }

        [JsonProperty("selfLink")]
        public string SelfLink { get; set; }
    }
}
