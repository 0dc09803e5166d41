/*
 * Holds the signed-in user's profile as read from JSON, with a display name built from the first
 * and last name. FromObject reads JSON into a temporary EllemexUser and copies each field across,
 * so this instance stays the one its holders see. ToString serializes with null values left out.
 */
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;

namespace BackItUp.OnlineService
{
    public class EllemexUser : IStorageUser, INotifyPropertyChanged
    {
        public EllemexUser()
        {
        }

        [JsonIgnore]
        public string Displayname
        {
            // E.g. "Ana" and "Lee" give "Ana Lee". A null part formats as empty, so a missing last
            // name leaves a trailing space. The setter always throws.
            get { return string.Format("{0} {1}", Firstname, Lastname); }
            set { throw new NotSupportedException(); }
        }

        [JsonProperty("email")]
        public string Email
        {
            get;
            set;
        }


        [JsonProperty("firstname")]
        public string Firstname
        {
            get;
            set;
        }

        [JsonProperty("lastname")]
        public string Lastname
        {
            get;
            set;
        }

        /// <summary>
        /// Not nullable, so a missing "created" key leaves the default DateTimeOffset value.
        /// </summary>
        [JsonProperty("created")]
        public DateTimeOffset Created
        {
            get;
            set;
        }

        [JsonProperty("lang")]
        public string Lang
        {
            get;
            set;
        }

        [JsonProperty("country")]
        public string Country
        {
            get;
            set;
        }


        [JsonProperty("uid")]
        public string Uid
        {
            get;
            set;
        }

        [JsonProperty("session_id")]
        public string Session_Id
        {
            get;
            set;
        }

        [JsonProperty("affiliate_id")]
        public string Affiliate_Id
        {
            get;
            set;
        }

        [JsonProperty("flags_active")]
        public bool Flags_Active
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            JsonSerializer jSerializer = new JsonSerializer();
            jSerializer.NullValueHandling = NullValueHandling.Ignore;
            return JObject.FromObject(this, jSerializer).ToString();
        }

        public void FromString(string objText)
        {
            JObject jOb = JObject.Parse(objText);
            this.FromObject(jOb);
        }

        public void FromObject(JObject jObj)
        {
            // Keys absent from the JSON overwrite the current values with null, false or the
            // default date.
            var obj = jObj.ToObject<EllemexUser>();
            Email = obj.Email;
            Firstname = obj.Firstname;
            Lastname = obj.Lastname;
            Created = obj.Created;
            Lang = obj.Lang;
            Country = obj.Country;
            Uid = obj.Uid;
            Session_Id = obj.Session_Id;
            Affiliate_Id = obj.Affiliate_Id;
            Flags_Active = obj.Flags_Active;
        }
    }
}
