/*
 * User profile from the me endpoint, with Email picking one usable address from the reply.
 */
using Newtonsoft.Json;
namespace BackItUp.Network.Requesting.OneDrive
{
    class Profile
    {
        [JsonProperty(PropertyName = "mail")]
        public string Mail { get; set; }

        [JsonProperty(PropertyName = "userPrincipalName")]
        public string UserPrincipalName { get; set; }

        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "givenName")]
        public string GivenName { get; set; }

        [JsonProperty(PropertyName = "jobTitle")]
        public string JobTitle { get; set; }

        /// <summary>
        /// Stored as User_ID, although the JSON name is id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string User_ID { get; set; }

        /// <summary>
        /// Prefers Mail, falls back to UserPrincipalName when Mail is null or empty, and returns an
        /// empty string if both are, so the result is never null. For example, a null Mail and a
        /// UserPrincipalName of "a@b" give "a@b".
        /// </summary>
        public string Email
        {
            get
            {
                if (!string.IsNullOrEmpty(Mail))
                {
                    return Mail;
                }

                if (!string.IsNullOrEmpty(UserPrincipalName))
                {
                    return UserPrincipalName;
                }

                return string.Empty;
            }
        }


    }
}
