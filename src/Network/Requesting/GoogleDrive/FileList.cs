/*
 * Binds one page of a file-listing JSON reply: the Items array of File objects, plus NextLink and
 * NextPageToken, which are null when the reply lacks them. The request classes below can take
 * NextLink as a ready-made next-page address.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class FileList
    {
        public FileList()
        {
        }

        [JsonProperty("etag")]
        public string ETag { get; set; }

        [JsonProperty("items")]
        public File[] Items { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("nextLink")]
        public string NextLink { get; set; }


        [JsonProperty("nextPageToken")]
        public string NextPageToken { get; set; }

        [JsonProperty("selfLink")]
        public string SelfLink { get; set; }
    }
}
