/*
 * Envelope whose error property holds the OneDriveError of a failed reply.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.OneDrive
{
    class OneDriveResult
    {
        [JsonProperty(PropertyName = "error")]
        public OneDriveError Error { get; set; }
    }
}
