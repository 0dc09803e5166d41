using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Ellemex;
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    /// <summary>
    /// Lists one page of a folder: GET /files/list?parentid=&amp;offset=&amp;num=&amp;showhidden=&amp;sortcrit=,
    /// with &amp;filter= when a filter is given.
    /// </summary>
    class ListItemRequest : EllemexStorageRequest
    {
        const string ApiUri = "/files/list";

        private int maxCount;
        private SortBy sortBy;

        private ListItemRequest(int maxCount, SortBy sortBy, RequestPriority priority)
            : base(priority, "get")
        {
            this.maxCount = maxCount;
            this.sortBy = sortBy;
        }

        public static ListItemRequest CreateListDirectoryRequest(string folderId, int offset, int maxCount, SortBy sortBy,
            bool isShowHidden, string filter, RequestPriority priority)
        {
            var request = new ListItemRequest(maxCount, sortBy, priority);
            request.Uri = PogoStatus.Instance.FormatHostApiUri(ApiUri) + string.Format(CultureInfo.InvariantCulture,
                "?parentid={0}&offset={1}&num={2}&showhidden={3}&sortcrit={4}",
                System.Uri.EscapeDataString(folderId), offset, maxCount, isShowHidden ? 1 : 0, Convert(sortBy));
            if (!string.IsNullOrEmpty(filter))
            {
                request.Uri += "&filter=" + System.Uri.EscapeDataString(filter);
            }
            return request;
        }

        /// <summary>
        /// The sortcrit value of a sort order.
        /// </summary>
        public static string Convert(SortBy sortBy)
        {
            switch (sortBy)
            {
                case SortBy.Name_Asce:
                    return "name";
                default:
                    throw new ArgumentOutOfRangeException("sortBy");
            }
        }

        internal override void CreateResponse()
        {
            Response = new ListItemResponse(maxCount, sortBy);
        }
    }

    /// <summary>
    /// A listing reply has the shape of a search reply: files in data, paging in details.
    /// </summary>
    class ListItemResponse : SearchItemsResponse
    {
        public ListItemResponse(int maxCount, SortBy sortBy)
            : base(null, default(SearchTargets), maxCount, sortBy)
        {
        }
    }

    /// <summary>
    /// Reads one item by its id: GET /files/get?fileid=.
    /// </summary>
    class GetItemRequest : EllemexStorageRequest
    {
        const string ApiUri = "/files/get";

        public GetItemRequest(string cloudId, RequestPriority priority)
            : base(priority, "get")
        {
            Uri = PogoStatus.Instance.FormatHostApiUri(ApiUri) + "?fileid=" + System.Uri.EscapeDataString(cloudId);
        }

        internal override void CreateResponse()
        {
            Response = new GetItemResponse();
        }
    }

    /// <summary>
    /// File is the item in data; null when the call failed.
    /// </summary>
    class GetItemResponse : EllemexResponse
    {
        public FileItem File { get; private set; }

        internal override void Decode()
        {
            base.Decode();
            var jsonRes = HttpResponse as JSonResponse;
            if (IsSucceeded && jsonRes != null && jsonRes.Object != null)
            {
                var data = jsonRes.Object.GetJObjectPropValue<JObject>("data");
                if (data != null)
                {
                    File = new FileItem(data);
                }
            }
        }
    }

    /// <summary>
    /// Creates a file or folder in a parent: POST /files/create. A file is created empty; its
    /// content goes to the address in its urls.
    /// </summary>
    class CreateItemRequest : EllemexStorageRequest
    {
        const string ApiUri = "/files/create";

        private JObject item;

        public CreateItemRequest(string parentId, string name, bool isDir, DateTimeOffset ctime, DateTimeOffset mtime,
            long size, RequestPriority priority)
            : base(priority, "post")
        {
            item = new JObject
            {
                ["parentid"] = parentId,
                ["name"] = name,
                ["isdir"] = isDir,
                ["ctime"] = ctime.ToString("o", CultureInfo.InvariantCulture),
                ["mtime"] = mtime.ToString("o", CultureInfo.InvariantCulture),
                ["size"] = size
            };
            Uri = PogoStatus.Instance.FormatHostApiUri(ApiUri);
        }

        protected override JObject CreateRequestBody()
        {
            return item;
        }

        internal override void CreateResponse()
        {
            Response = new CreateItemResponse();
        }
    }

    class CreateItemResponse : GetItemResponse
    {
    }

    /// <summary>
    /// Downloads a file's content from its download address, with the headers its urls list.
    /// </summary>
    class DownloadItemRequest : EllemexStorageRequest
    {
        public DownloadItemRequest(string fileUri, RequestPriority priority)
            : base(priority, "get")
        {
            Uri = fileUri;
        }

        public DownloadItemRequest(string fileUri, IEnumerable<string> headers, RequestPriority priority)
            : this(fileUri, priority)
        {
            requestHeaders = headers.Select(HttpHeaderHelper.SplitHeader).Where(pair => pair.HasValue).Select(pair => pair.Value).ToList();
        }

        internal override void CreateResponse()
        {
            Response = new DownloadItemResponse();
        }
    }

    class DownloadItemResponse : EllemexResponse
    {
        /// <summary>
        /// The part received last, while OnProgressing is raised.
        /// </summary>
        public System.IO.Stream PartDataStream { get { return ResponseStream; } }

        protected override void ReportProgressing(long sended, long total, int latestSize)
        {
            base.ReportProgressing(sended, total, latestSize);
            CleanResponseStream();
        }
    }
}
