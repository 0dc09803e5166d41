/*
 * Holds the result of an authorization: access token, API host, expiry, token type and the user's
 * subscriptions. The public constructor takes ready values. The internal one reads them from a
 * JObject, keeps that object in RawJsonData and builds each Subscription through
 * Subscription.FromObject.
 */
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace BackItUp.OnlineService
{
    public class StorageAuthoization
    {
        public StorageAuthoization(string access_token, string api_host, int expires_in, string token_type, IEnumerable<Subscription> subscriptions)
        {
            AccessToken = access_token;
            ApiHost = api_host;
            ExpiresIn = expires_in;
            TokenType = token_type;
            Subscriptions = subscriptions;
        }
        public string AccessToken { get; private set; }
        public string ApiHost { get; private set; }
        public int ExpiresIn { get; private set; }
        public string TokenType { get; private set; }
        /// <summary>
        /// Unlike the other members, this can be replaced after construction.
        /// </summary>
        public IEnumerable<Subscription> Subscriptions { get; set; }

        /// <summary>
        /// OnlineStorage 2013 uses this property to get old proporeties and encourages user to upgrade to 2014
        /// </summary>
        public JObject RawJsonData { get; private set; }

        internal StorageAuthoization(JObject jStorageAuthoization)
        {
            // Only this constructor sets RawJsonData; the public one leaves it null.
            RawJsonData = jStorageAuthoization;

            AccessToken = JSonHelper.GetJObjectPropStringValue(jStorageAuthoization, "access_token");
            ApiHost     = JSonHelper.GetJObjectPropStringValue(jStorageAuthoization, "api_host");
            ExpiresIn   = JSonHelper.GetJObjectPropIntValue(jStorageAuthoization, "expires_in");
            TokenType   = JSonHelper.GetJObjectPropStringValue(jStorageAuthoization, "token_type");
            var jSubscriptions = JSonHelper.GetJObjectPropValue<JArray>(jStorageAuthoization, "subscriptions");
            // API needs a least one subscription, the one which the user purchased/ subscribed. 
            var subscripionList = new List<Subscription>();
            foreach (var jItem in jSubscriptions)
            {
                // Each array element is read as a JObject and copied into a fresh Subscription,
                // keeping the array's order.
                var jSubscripion = jItem as JObject;
                var subscripion = new Subscription();
                subscripion.FromObject(jSubscripion);
                subscripionList.Add(subscripion);
            }
            Subscriptions = subscripionList;
        }
    }
}
