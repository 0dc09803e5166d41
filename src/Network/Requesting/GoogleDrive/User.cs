/*
 * JSON model of a Drive user, with a nested PictureData that holds the picture URL. ETag has no
 * JsonProperty attribute, so it is matched by its property name.
 */
using System;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class User
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// Nullable, so a missing field stays distinct from false.
        /// </summary>
        [JsonProperty("isAuthenticatedUser")]
        public Nullable<bool> IsAuthenticatedUser { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("permissionId")]
        public string PermissionId { get; set; }

        [JsonProperty("picture")]
        public PictureData Picture { get; set; }

        public class PictureData
        {

            [JsonProperty("url")]
            public string Url { get; set; }
        }
    }
}
