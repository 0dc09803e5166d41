/*
 * Sends a POST to the storage host's share-creation endpoint with a JSON body listing the file
 * names to share. A ShareItemResponse reads back the share that was created.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using BackItUp.Network.Requesting.Ellemex;
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    class ShareItemRequest : EllemexStorageRequest
    {
        const string ApiUri = "/shares/create";

        public ShareItemRequest(IEnumerable<string> names, RequestPriority priority = RequestPriority.Normal)
            : base(priority, "post")
        {
            // The names are copied into a new list when the request is built, so later changes to
            // the caller's collection do not change the body. A null sequence throws here.
            Names = new List<string>(names);
            Uri = PogoStatus.Instance.FormatHostApiUri(ApiUri);
        }

        protected override JObject CreateRequestBody()
        {
            JObject obj = new JObject();

            JArray array = new JArray();
            foreach (var item in Names)
            {
                array.Add(new JValue(item));
            }

            // The body has the shape {"filenames": ["a", "b"]}; an empty Names gives an empty
            // array.
            obj["filenames"] = array;

            return obj;
        }

        internal override void CreateResponse()
        {
            Response = new ShareItemResponse();
        }

        public IEnumerable<string> Names { get; private set; }
    }
}
