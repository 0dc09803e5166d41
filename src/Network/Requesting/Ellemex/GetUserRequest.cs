/*
 * Fetches the signed-in user's record with an authorized GET and fills an EllemexUser from the
 * reply's "data" object. The token goes into an Authorization header in the constructor, and
 * Encode copies that header list onto the GET request.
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
    internal class GetUserRequest : EllemexRequest
    {
        public GetUserRequest(string token)
            :base(RequestPriority.High)
        {
            requestHeaders = new List<KeyValuePair<string, string>>();

            requestHeaders.Add(new KeyValuePair<string, string>(AuthorizationKey, token));

            Uri = EllemexBackupServerUrl + GetUserUri;

        }

        private const string GetUserUri = @"/api/v1/user";

        public string Token { get; private set; }


        internal override void Encode()
        {
            HttpRequest = new HttpRequest(Uri, "get");

            // Headers are attached only when the list has entries.
            if(!requestHeaders.IsNullOrEmpty())
            {
                HttpRequest.Headers = requestHeaders;
            }
        }

        internal override void CreateResponse()
        {
            Response = new GetUserResponse();
        }
    }

    internal class GetUserResponse : EllemexResponse
    {
        /// <summary>
        /// Null unless the call succeeded and the reply carried a "data" object.
        /// </summary>
        public EllemexUser User { get; private set; }
        internal override void Decode()
        {
            base.Decode();
            if (IsSucceeded)
            {
                var jResp = HttpResponse as JSonResponse;

                if (jResp != null && jResp.Object != null)
                {
                    JObject jsonObj = JSonHelper.GetJObjectPropValue<JObject>(jResp.Object, "data");
                    if (!jsonObj.IsNull())
                    {
                        this.User = new EllemexUser();
                        User.FromObject(jsonObj);
                    }
                }
            }
        }
    }

}
