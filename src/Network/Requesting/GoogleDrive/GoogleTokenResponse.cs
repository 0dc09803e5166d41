/*
 * Extends the shared token response with the granted scope string, read from the JSON "scope" key.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class GoogleTokenResponse : DriveBase.TokenResponse
    {
        public GoogleTokenResponse()
            : base()
        {
        }

        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
