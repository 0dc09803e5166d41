/*
 * Decodes a subscription reply. On success it builds a StorageAuthoization from the JSON data
 * object. On failure only the base error fields are set and StorageAuthoization stays null.
 */
using System;
using BackItUp.Network.Http;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting.Help;
using BackItUp.OnlineService;
using BackItUp.NLogger;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.Ellemex
{
    class SubscribeResponse : EllemexResponse
    {
        public StorageAuthoization StorageAuthoization { get; set; }

        public SubscribeResponse():base()
        {
        }

        internal override void Decode()
        {
            base.Decode();
            // Failed replies stop here, after the base class has already filled in the error
            // fields.
            if (!IsSucceeded)
            {
                return;
            }
            JSonResponse jresp = HttpResponse as JSonResponse;

            if (jresp != null && jresp.Object != null)
            {
                JObject jObj = JSonHelper.GetJObjectPropValue<JObject>(jresp.Object, "data");
                // Without a data object, StorageAuthoization stays unset.
                if (!jObj.IsNull())
                {
                    StorageAuthoization = new StorageAuthoization(jObj);
                }
            }
        }
    }
}
