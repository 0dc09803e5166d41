/*
 * Error code and message, as sent in the error object of a failed reply.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.OneDrive
{
    public class OneDriveError
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
