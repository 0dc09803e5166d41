/*
 * Display name, given name and email of a user; the email is read from the JSON mail field.
 */
using Newtonsoft.Json;
namespace BackItUp.Network.Requesting.OneDrive
{
    public class User
    {
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "givenName")]
        public string GivenName { get; set; }

        [JsonProperty(PropertyName = "mail")]
        public string EmailAddress { get; set; }
    }
}
