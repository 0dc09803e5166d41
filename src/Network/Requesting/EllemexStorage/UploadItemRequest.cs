/*
 * Builds a PUT request that sends a stream to one of two places: the storage host's upload
 * endpoint, keyed by a file id, or a full item URI, optionally with extra headers. Whichever
 * identity was used is kept as CloudIdentity and handed to the UploadItemResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Ellemex;
using BackItUp.Network.Requesting.Help;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    class UploadItemRequest : EllemexStorageRequest
    {
        const string ApiUri = "/files/upload";

        /// <summary>
        /// Uploads by file id: the id goes into the fileid query parameter of the host upload path.
        /// </summary>
        public UploadItemRequest(string cloudId, Stream stream, RequestPriority priority = RequestPriority.Normal)
            : base(priority, "put")
        {
            CloudIdentity = cloudId;
            RequestStream = stream;

            Uri = PogoStatus.Instance.FormatHostApiUri(ApiUri);

            Uri += string.Format("?fileid={0}", CloudIdentity);
        }

        /// <summary>
        /// Uploads to a ready-made address. Its absolute form is both the target URI and the
        /// identity passed to the response.
        /// </summary>
        public UploadItemRequest(Uri itemUri, Stream stream, RequestPriority priority = RequestPriority.Normal)
            : base(priority, "put")
        {
            CloudIdentity = itemUri.AbsoluteUri;
            RequestStream = stream;

            Uri = CloudIdentity;
        }

        /// <summary>
        /// Works like the URI constructor, plus raw header lines. Each line is split by
        /// HttpHeaderHelper.SplitHeader, and lines it cannot split are dropped without error.
        /// </summary>
        public UploadItemRequest(Uri itemUri, IEnumerable<string> headers, Stream stream,
            RequestPriority priority = RequestPriority.Normal)
            : base(priority, "put")
        {
            CloudIdentity = itemUri.AbsoluteUri;
            RequestStream = stream;

            Uri = CloudIdentity;

            // Starts a fresh header list for this request, so only the given headers are carried.
            requestHeaders = new List<KeyValuePair<string, string>>();
            foreach (var header in headers)
            {
                var pair = HttpHeaderHelper.SplitHeader(header);
                if (pair.HasValue)
                {
                    requestHeaders.Add(pair.Value);
                }
            }
        }

        internal override void CreateResponse()
        {
            Response = new UploadItemResponse(CloudIdentity);
        }

        public string CloudIdentity { get; private set; }

        public string Name { get; private set; }
    }
}
