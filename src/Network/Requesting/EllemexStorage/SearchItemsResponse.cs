/*
 * Decodes the reply to a file search into paging numbers and a list of FileItem objects. The
 * criteria, targets, page size and sort order are copied from the request that created the
 * response. Decode runs the base decoding first and reads the JSON body only when that decoding
 * marked the call as succeeded.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BackItUp.Network.Requesting.Ellemex;
using BackItUp.OnlineService;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    class SearchItemsResponse : EllemexResponse
    {
        public SearchItemsResponse(string searchCrit, SearchTargets searchTargets, int maxCount, SortBy sortBy)
        {
            SearchCrit = searchCrit;
            SearchTargets = searchTargets;
            MaxCount = maxCount;
            SortBy = sortBy;
        }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                // Cleared first, so decoding the same response again replaces the list instead of
                // appending duplicates.
                files.Clear();

                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    JObject details = jsonRes.Object.GetJObjectPropValue<JObject>("details");
                    // If the reply has no details object, Offset, Count and TotalCount keep their
                    // earlier values, which start at zero.
                    if (details != null)
                    {
                        Offset = details.GetJObjectPropIntValue("offset");
                        Count = details.GetJObjectPropIntValue("count");
                        TotalCount = details.GetJObjectPropIntValue("total");
                    }

                    JArray dataList = jsonRes.Object.GetJObjectPropValue<JArray>("data");
                    // A missing or empty data array leaves Files empty.
                    if (!dataList.IsNullOrEmpty())
                    {
                        // Each array element is cast to JObject, so an element of any other JSON
                        // kind makes the loop throw.
                        foreach (JObject file in dataList)
                        {
                            files.Add(new FileItem(file));
                        }
                    }
                }
            }
        }

        public int Offset { get; private set; }

        public int Count { get; private set; }

        public int TotalCount { get; private set; }

        public IEnumerable<FileItem> Files { get { return files; } }

        public string SearchCrit { get; private set; }

        public SearchTargets SearchTargets { get; private set; }

        public int MaxCount { get; private set; }

        public SortBy SortBy { get; private set; }

        List<FileItem> files = new List<FileItem>();
    }
}
