/*
 * JSON model of a Drive permission entry, with each property mapped to its camelCase JSON name by
 * JsonProperty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class Permission
    {
        /// <summary>
        /// A list of extra roles, or null when the field is absent.
        /// </summary>
        [JsonProperty("additionalRoles")]
        public IList<string> AdditionalRoles { get; set; }

        [JsonProperty("authKey")]
        public string AuthKey { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get;set; }

        [JsonProperty("etag")]
        public string ETag { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set;}

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("photoLink")]
        public string PhotoLink { get; set; }

        /// <summary>
        /// Role and Type are kept as plain strings and aren't checked against any set of values
        /// here.
        /// </summary>
        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("selfLink")]
        public string SelfLink { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Nullable, so an absent field stays null instead of becoming false.
        /// </summary>
        [JsonProperty("withLink")]
        public Nullable<bool> WithLink { get; set; }
    }
}
