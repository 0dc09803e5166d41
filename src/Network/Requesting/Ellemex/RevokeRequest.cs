/*
 * Builds a high-priority request to the Ellemex revoke endpoint, with the given token in the
 * authorization header, and pairs it with a RevokeResponse.
 */
using System.Collections.Generic;
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.Ellemex
{
    class RevokeRequest : EllemexRequest
    {
        const string RevokeApiUri = "/api/v1/auth/ncs/revoke";

        public RevokeRequest(string token)
            : base(RequestPriority.High)
        {
            // A fresh list is created here, so this constructor adds only the authorization
            // header.
            this.requestHeaders = new List<KeyValuePair<string, string>>();
            this.requestHeaders.Add(new KeyValuePair<string, string>(AuthorizationKey, token));
            Uri = "https://services.storage-account.example" + RevokeApiUri;
        }

        internal override void CreateResponse()
        {
            this.Response = new RevokeResponse();
        }

    }
}
