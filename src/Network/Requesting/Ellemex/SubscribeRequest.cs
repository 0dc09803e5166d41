/*
 * Builds a high-priority request to the Ellemex storage subscription auth endpoint, with the token
 * in the authorization header; SubscribeResponse decodes its reply.
 */
using System;
using System.Collections.Generic;
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.Ellemex
{
    class SubscribeRequest:EllemexRequest
    {
        public SubscribeRequest(string token):base(RequestPriority.High)
        {
            Uri = "https://services.storage-account.example/api/v1/subscriptions/storage/auth";
            this.requestHeaders = new List<KeyValuePair<string, string>>();
            this.requestHeaders.Add(new KeyValuePair<string, string>(AuthorizationKey, token));
        }
        internal override void CreateResponse()
        {
            this.Response = new SubscribeResponse();
        }
    }
}
