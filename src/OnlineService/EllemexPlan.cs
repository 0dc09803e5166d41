/*
 * Holds a plan record as read from JSON by Json.NET. Plan carries its identity, its Details and
 * its PlanPrice, and Details carries a capacity and a feature flag. The JsonProperty attributes
 * map the lower-case keys onto properties whose setters are private, so values come in only
 * through deserialization and callers can only read them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BackItUp.OnlineService
{
    public class Plan
    {
        public Plan()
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

        [JsonProperty("provplanid")]
        public string ProvPlanId
        {
            get;
            private set;
        }

        [JsonProperty("name")]
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled from the nested "details" object and left null when the JSON has no such key;
        /// Subscription.IsPaidVersion checks for that null.
        /// </summary>
        [JsonProperty("details")]
        public Details Details
        {
            get;
            private set;
        }

        [JsonProperty("price")]
        public PlanPrice Price
        {
            get;
            private set;
        }

        [JsonProperty("upgrades")]
        public IList<string> Upgrades
        {
            get;
            private set;
        }
    }

    public class Details
    {
        public Details()
        {

        }

        /// <summary>
        /// Nullable, so a missing or null "capacity" stays null instead of becoming zero.
        /// </summary>
        [JsonProperty("capacity")]
        public long? Capacity
        {
            get;
            private set;
        }

        [JsonProperty("all_features")]
        public bool All_features
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Has no JsonProperty mapping. It is built only through its internal constructor, which JSON
    /// fills by the parameter names, and its values are fixed afterwards.
    /// </summary>
    public class PlanPrice
    {
        /// <summary>
        /// Json.NET matches JSON keys to these parameter names, so the keys must be
        /// "monthly_formatted" and "yearly_formatted" with their underscores for those two values
        /// to be filled.
        /// </summary>
        [JsonConstructor]
        internal PlanPrice(string currency, float monthly, float yearly, string monthly_formatted, string yearly_formatted)
        {
            this.Currency = currency;
            this.Monthly = monthly;
            this.Yearly = yearly;
            this.Monthly_Formatted = monthly_formatted;
            this.Yearly_Formatted = yearly_formatted;
        }

        public string Currency
        {
            get;
            private set;
        }

        public float Monthly
        {
            get;
            private set;
        }

        public float Yearly
        {
            get;
            private set;
        }

        public string Monthly_Formatted
        {
            get;
            private set;
        }

        public string Yearly_Formatted
        {
            get;
            private set;
        }
    }
}
