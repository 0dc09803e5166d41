/*
 * Error code and message pair, mapped from the JSON code and message fields.
 */
using Newtonsoft.Json;
namespace BackItUp.Network.Requesting.OneDrive
{
    public class Error
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
