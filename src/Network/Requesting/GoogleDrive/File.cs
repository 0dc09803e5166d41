using System;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    /// <summary>
    /// A Drive file or folder. Requests fill the first four; replies fill the rest.
    /// </summary>
    public class File
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("parents")]
        public ParentReference[] Parents { get; set; }

        /// <summary>
        /// As sent, for example "2024-01-31T14:05:09.300Z".
        /// </summary>
        [JsonProperty("modifiedDate")]
        public string ModifiedDateRaw { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("fileSize")]
        public long? FileSize { get; set; }

        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }
    }
}
