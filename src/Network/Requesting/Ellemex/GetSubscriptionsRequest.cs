/*
 * Fetches the account's subscriptions with an authorized GET and turns each element of the reply's
 * "data" array into a Subscription. The constructor stores the token as an Authorization header.
 * Encode attaches that header list to the GET. The response's Decode fills Subscriptions only when
 * the call succeeded.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Help;
using BackItUp.OnlineService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace BackItUp.Network.Requesting.Ellemex
{
    internal class GetSubscriptionsRequest : EllemexRequest
    {
        public GetSubscriptionsRequest(string token)
            : base(RequestPriority.High)
        {
            requestHeaders = new List<KeyValuePair<string, string>>();

            // The token is sent as the whole header value, and no scheme prefix is added here.
            requestHeaders.Add(new KeyValuePair<string, string>(AuthorizationKey, token));

            Uri = EllemexBackupServerUrl + GetSubscriptionsApiUri;

        }

        private const string GetSubscriptionsApiUri = @"/api/v1/subscriptions/pogoplug";

        internal override void Encode()
        {
            HttpRequest = new HttpRequest(Uri, "get");

            // Headers are attached only when the list has at least one entry.
            if (!requestHeaders.IsNullOrEmpty())
            {
                HttpRequest.Headers = requestHeaders;
            }
        }

        internal override void CreateResponse()
        {
            Response = new GetSubscriptionsResponse();
        }
    }

    internal class GetSubscriptionsResponse : EllemexResponse
    {
        /// <summary>
        /// Null when the call fails or the reply has no "data" array, and an empty list when the
        /// array is empty.
        /// </summary>
        public IEnumerable<Subscription> Subscriptions { get; private set; }

        internal override void Decode()
        {
            base.Decode();
            if (IsSucceeded)
            {
                var jResp = HttpResponse as JSonResponse;

                if (jResp != null && jResp.Object != null)
                {
                    JArray data = JSonHelper.GetJObjectPropValue<JArray>(jResp.Object, "data");
                    if (!data.IsNull())
                    {
                        var subscriptions = new List<Subscription>();
                        // An element that isn't a JSON object reaches FromObject as null, because
                        // the cast uses "as".
                        foreach(JToken jToken in data)
                        {
                            var subscription = new Subscription();
                            subscription.FromObject(jToken as JObject);

                            subscriptions.Add(subscription);
                        }
                        Subscriptions = subscriptions;
                    }
                }
            }
        }
    }
}
