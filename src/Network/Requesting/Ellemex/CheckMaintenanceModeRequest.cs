/*
 * Asks the backup server, at realtime priority, whether it is in maintenance mode. On success the
 * response builds a MaintanceMode from the reply's "data" object. The request has no Encode
 * override, so the method and body come from the base request classes.
 */
using System;

using BackItUp.Network.Http;
using BackItUp.Network.Common;
using Newtonsoft.Json.Linq;
using BackItUp.OnlineService;
using BackItUp.Network.Requesting.Help;

namespace BackItUp.Network.Requesting.Ellemex
{
    internal class CheckMaintenanceModeRequest : EllemexRequest
    {
        private const string CheckMaintenanceModeApiUri = @"/api/v1/maintenance/check";

        public CheckMaintenanceModeRequest() 
            : base(RequestPriority.Realtime)
        {
            Uri = EllemexBackupServerUrl + CheckMaintenanceModeApiUri;
        }

        internal override void CreateResponse()
        {
            Response = new CheckMaintenanceModeResponse();
        }
    }

    internal class CheckMaintenanceModeResponse : EllemexResponse
    {
        /// <summary>
        /// Stays null when the request fails or the reply has no "data" object.
        /// </summary>
        public MaintanceMode MaintanceMode { get; set; }
        internal override void Decode()
        {
            base.Decode();
            if(IsSucceeded)
            {
                var jResp = this.HttpResponse as JSonResponse;

                if (jResp != null && jResp.Object != null)
                {
                    JObject jsonObj = JSonHelper.GetJObjectPropValue<JObject>(jResp.Object, "data");
                    if (!jsonObj.IsNull())
                    {
                        MaintanceMode = new MaintanceMode(jsonObj);
                    }
                }
            }
        }
    }
}
