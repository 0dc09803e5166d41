/*
 * File facet of a drive item, giving its MIME type and the processingMetadata flag; a missing flag
 * reads as false.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.OneDrive
{
    public class File
    {
        public File()
        { }

        [JsonProperty(PropertyName = "mimeType")]
        public string MimeType { get; set; }

        [JsonProperty(PropertyName = "processingMetadata")]
        public bool ProcessingMetadata { get; set; }
    }
}
