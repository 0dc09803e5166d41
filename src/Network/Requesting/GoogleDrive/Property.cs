/*
 * Maps a JSON key-value property resource (key, value, visibility, etag and links) onto a type
 * Newtonsoft.Json can fill. Each member is bound to its JSON key by attribute.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class Property
    {
        public Property()
        {

        }

        [JsonProperty("etag")]
        public string ETag { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("selfLink")]
        public string SelfLink { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("visibility")]
        public string Visibility { get; set; }
    }

}
