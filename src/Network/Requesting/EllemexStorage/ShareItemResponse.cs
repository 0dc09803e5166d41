using BackItUp.Network.Http;
using BackItUp.OnlineService;
using Newtonsoft.Json.Linq;
using System;
using BackItUp.Network.Requesting.Ellemex;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    /// <summary>
    /// Share stays null when the call failed or the reply has no "data" object.
    /// </summary>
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
                var jsonObj = HttpResponse as JSonResponse;
                if (jsonObj != null && jsonObj.Object != null)
                {
                    JObject infor = jsonObj.Object["data"] as JObject;
                    if (infor != null)
                    {
                        Share = new ShareEntity(infor);
                    }
                }
            }
        }

        public ShareEntity Share { get; private set; }
    }
}
