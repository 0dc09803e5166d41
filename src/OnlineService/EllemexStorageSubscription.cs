/*
 * Models a storage subscription read from JSON: its dates, state and currency, its Plan, its
 * EllemexSpace usage and its Urls, plus read-only helpers derived from the plan and the space.
 * ToString writes the object back to JSON with null values left out. FromString and FromObject
 * read JSON into a temporary instance and copy its fields into this one.
 */
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
namespace BackItUp.OnlineService
{
    public class Subscription : IStorageSubscription
    {
        public Subscription()
        {
        }

        [JsonProperty("id")]
        public int Id
        {
            get;
            private set;
        }

        [JsonProperty("provider")]
        public string Provider
        {
            get;
            private set;
        }

        [JsonProperty("type")]
        public string Type
        {
            get;
            private set;
        }

        [JsonProperty("subprovid")]
        public string SubProvId
        {
            get;
            private set;
        }

        [JsonProperty("creationdate")]
        public DateTimeOffset? CreationDate
        {
            get;
            private set;
        }

        [JsonProperty("modificationdate")]
        public DateTimeOffset? ModificationDate
        {
            get;
            private set;
        }

        [JsonProperty("expirationdate")]
        public DateTimeOffset? ExpirationDate
        {
            get;
            private set;
        }

        [JsonProperty("state")]
        public string State
        {
            get;
            private set;
        }

        [JsonProperty("currency")]
        public string Currency
        {
            get;
            private set;
        }

        [JsonProperty("plan")]
        public Plan Plan
        {
            get;
            private set;
        }

        [JsonProperty("space")]
        public EllemexSpace Space
        {
            get;
            private set;
        }

        [JsonProperty("urls")]
        public Urls Urls
        {
            get;
            private set;
        }

        [JsonIgnore]
        public long? TotalSpace
        {
            // Read through Space and null when the JSON had no "space" object; the setter always
            // throws.
            get { return Space == null ? null : Space.Capacity; }
            set { throw new NotSupportedException(); }
        }

        [JsonIgnore]
        public long? UsedSpace
        {
            get { return Space == null ? null : Space.Used; }
            set { throw new NotSupportedException(); }
        }

        [JsonIgnore]
        public bool IsPaidVersion
        {
            // True whenever the plan or its details are missing, so a subscription without plan
            // data counts as paid. Otherwise it follows all_features.
            get { return this.Plan == null || this.Plan.Details == null || this.Plan.Details.All_features;}
        }
        [JsonIgnore]
        public bool IsProFeatureEnable
        {
            get
            {
                bool rtn = false;
                // With no plan the result stays false.
                if (this.Plan != null)
                {
                    if (this.Plan.Id != 1001)// "free" plan is 1001 
                    {
                        rtn = true;
                    }
                }
                return rtn;
            }
        }

        [JsonIgnore]
        public bool IsUnlimitedAccount
        {
            get
            {
                bool result = false;
                // With no plan the result stays false; otherwise it depends only on the plan id.
                if (this.Plan != null)
                {
                    if (this.Plan.Id == 1004)//1004 is the unlimited/business account plan--free
                    {
                        result = true;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// JsonIgnore keeps the derived properties out of the output, and null fields are dropped:
        /// e.g. a subscription with no Urls has no "urls" key.
        /// </summary>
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

        /// <summary>
        /// Same copy-in pattern as EllemexUser: the instance is kept for existing references, and
        /// new fields must be listed here.
        /// </summary>
        public void FromObject(JObject jObj)
        {
            // Keys missing from jObj come out as null or zero in obj, and those values overwrite
            // what this instance held before.
            var obj = jObj.ToObject<Subscription>();
            Id = obj.Id;
            Provider = obj.Provider;
            Type = obj.Type;
            SubProvId = obj.SubProvId;
            CreationDate = obj.CreationDate;
            ModificationDate = obj.ModificationDate;
            ExpirationDate = obj.ExpirationDate;
            State = obj.State;
            Currency = obj.Currency;
            Plan = obj.Plan;
            Space = obj.Space;
            Urls = obj.Urls;
        }
    }

    public class EllemexSpace
    {
        public EllemexSpace()
        {
        }

        /// <summary>
        /// Each size is nullable, so a missing key stays null rather than zero.
        /// </summary>
        [JsonProperty("free")]
        public long? Free { get; private set; }

        [JsonProperty("used")]
        public long? Used { get; private set; }

        [JsonProperty("capacity")]
        public long? Capacity { get; private set; }
    }

    public class Urls
    {
        public Urls()
        {
        }

        [JsonProperty("payment_details")]
        public string Payment_Details { get; private set; }

        [JsonProperty("cancellation")]
        public string Cancellation { get; private set; }

        [JsonProperty("confirmation")]
        public string Confirmation { get; private set; }

        [JsonProperty("invoice")]
        public string Invoice { get; private set; }
    }
}
