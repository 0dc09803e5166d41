/*
 * Reads the share created by a ShareItemRequest from the data object of a successful reply.
 */
using BackItUp.Network.Http;
using BackItUp.OnlineService;
using Newtonsoft.Json.Linq;
using System;
using BackItUp.Network.Requesting.Ellemex;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    class ShareItemResponse : EllemexResponse
    {
        public ShareItemResponse()
        {
        }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    // The as cast yields null when data is missing or is not a JSON object. Share
                    // then stays null, as it does for any failed call.
                    JObject data = jsonRes.Object["data"] as JObject;
                    if (data != null)
                    {
                        Share = new ShareEntity(data);
                    }
                }
            }
        }

        public ShareEntity Share { get; private set; }
    }
}
