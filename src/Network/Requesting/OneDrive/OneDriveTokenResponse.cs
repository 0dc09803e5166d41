/*
 * Token reply fields from TokenResponse, plus the granted scope read from the scope field.
 */
using BackItUp.Network.Requesting.CloudDrive;
using BackItUp.Network.Requesting.DriveBase;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.OneDrive
{
    public class OneDriveTokenResponse : TokenResponse
    {
        public OneDriveTokenResponse()
        { }

        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }
    }
}
