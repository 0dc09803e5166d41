/*
 * Location of a drive item's parent: drive id and type, item id, name, path and share id. Each
 * field is a string that stays null when it is absent from the reply.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.OneDrive
{
    public class ParentReference
    {
        [JsonProperty(PropertyName = "driveId")]
        public string DriveId { get; set; }

        [JsonProperty(PropertyName = "driveType")]
        public string DriveType { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        [JsonProperty(PropertyName = "shareId")]
        public string ShareId { get; set; }

        public ParentReference()
        { }
    }
}
