/*
 * Plain data classes that Json.NET fills from the drive resource returned by the me/drive call.
 * The attributes map the camelCase JSON names onto the properties, and the nested types hold the
 * owner and quota objects.
 */
using Newtonsoft.Json;
namespace BackItUp.Network.Requesting.OneDrive
{
    public class About
    {

        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }

        [JsonProperty(PropertyName = "driveType")]
        public string DriveType { get; set; }

        /// <summary>
        /// Owner wraps a user object of type UserData, whereas the top-level User property uses the
        /// separate User class.
        /// </summary>
        [JsonProperty(PropertyName = "owner")]
        public OwnerData Owner { get; set; }

        [JsonProperty(PropertyName = "quota")]
        public QuotaData Quota { get; set; }

        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        public class OwnerData
        {
            public OwnerData()
            { }

            [JsonProperty(PropertyName = "user")]
            public UserData User { get; set; }
        }

        public class UserData
        {
            public UserData()
            { }

            [JsonProperty(PropertyName = "id")]
            public string ID { get; set; }

            [JsonProperty(PropertyName = "displayName")]
            public string DisplayName { get; set; }
        }

        /// <summary>
        /// All three counts are nullable, so a field missing from the reply stays null instead of
        /// reading as zero.
        /// </summary>
        public class QuotaData
        {
            public QuotaData()
            { }

            [JsonProperty(PropertyName = "deleted")]
            public long? Deleted { get; set; }

            [JsonProperty(PropertyName = "remaining")]
            public long? Remaining { get; set; }

            [JsonProperty(PropertyName = "state")]
            public string State { get; set; }

            [JsonProperty(PropertyName = "total")]
            public long? Total { get; set; }
        }
    }
}
