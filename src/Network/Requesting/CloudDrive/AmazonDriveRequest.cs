/*
 * Amazon Drive calls built on the drive base request. Each request class sets its Uri, and where
 * needed a body, and CreateResponse picks the reply type whose typed property reads the JSON.
 * Metadata calls go to the drive server, token and profile calls to the API server, and upload
 * calls to the content server. Multipart uploads are put together from three streams: a header
 * part, the caller's stream and a closing boundary. The typed properties read the reply only when
 * it succeeded and is a JSON object; otherwise they give null or default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.OnlineService.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.CloudDrive
{
    /// <summary>
    /// Base for Amazon Drive calls: metadata under drive/v1, tokens and the profile at api.amazon.com,
    /// content under cdproxy.
    /// </summary>
    class AmazonDriveRequest : DriveBaseRequest
    {
        private const string MetadataServerUri = "https://drive.amazonaws.com/drive/v1/";
        private const string AmazonApiServerUri = "https://api.amazon.com/";
        public const string ContentServerUri = "https://content-na.drive.amazonaws.com/cdproxy/";

        /// <summary>
        /// uri may be null here, because several subclasses build their address from the base's
        /// server URIs and set Uri after the base constructor has run.
        /// </summary>
        public AmazonDriveRequest(AmazonDriveStatus status, string uri, RequestPriority priority, string method = "get", string contentType = null)
            : base(status, MetadataServerUri, AmazonApiServerUri, priority, method, contentType)
        {
            Uri = uri;
        }

        protected override string GetToken()
        {
            // Through AmazonDriveStatus.SetToken the token is kept as its type, a space and the
            // token, for example "bearer abc". With no status, an empty token is given.
            return driveStatus == null ? string.Empty : driveStatus.ValToken;
        }

        internal override void CreateResponse()
        {
            Response = new AmazonDriveResponse();
        }
    }

    /// <summary>
    /// An Amazon Drive reply; a failed one carries its message.
    /// </summary>
    class AmazonDriveResponse : DriveBaseResponse
    {
        public AmazonDriveResponse() : base(null) { }

        public string Message { get; private set; }

        internal override void Decode()
        {
            base.Decode();
            var jsonRes = HttpResponse as JSonResponse;
            if (!IsSucceeded && jsonRes != null && jsonRes.Object != null)
            {
                // The service's "message" is preferred; "error_description" is used otherwise.
                // Message stays null on success or when the reply is not a JSON object.
                Message = (string)(jsonRes.Object["message"] ?? jsonRes.Object["error_description"]);
            }
        }

        protected T Read<T>()
        {
            var jsonRes = HttpResponse as JSonResponse;
            // Deserializes on each call, so every read of a typed property builds a new object.
            // Failed replies and replies that are not JSON objects give default(T), which is null
            // for the classes used here.
            return IsSucceeded && jsonRes != null && jsonRes.Object != null ? jsonRes.Object.ToObject<T>() : default(T);
        }
    }

    /// <summary>
    /// The authorization-code grant, or with a RefreshTokenEntry the refresh-token grant.
    /// </summary>
    class GetTokenRequest : AmazonDriveRequest
    {
        public GetTokenRequest(AmazonDriveStatus status, GetTokenEntry entry)
            : this(status, entry.ToString())
        {
        }

        public GetTokenRequest(AmazonDriveStatus status, RefreshTokenEntry entry)
            : this(status, entry.ToString())
        {
        }

        private GetTokenRequest(AmazonDriveStatus status, string form)
            : base(status, null, RequestPriority.Realtime, "post", "application/x-www-form-urlencoded")
        {
            Uri = GetApiServerUri() + "auth/o2/token";
            // The grant is sent as one form-encoded body, built from the entry's ToString.
            RequestStreams = new StreamCollection(new MemoryStream(Encoding.UTF8.GetBytes(form)));
        }

        internal override void CreateResponse()
        {
            Response = new GetTokenResponse();
        }
    }

    class GetTokenResponse : AmazonDriveResponse
    {
        public TokenResponse Token { get { return Read<TokenResponse>(); } }
    }

    /// <summary>
    /// The user's profile: name and email.
    /// </summary>
    class GetProfileRequest : AmazonDriveRequest
    {
        public GetProfileRequest(AmazonDriveStatus status)
            : base(status, null, RequestPriority.Realtime)
        {
            Uri = GetApiServerUri() + "user/profile";
        }

        internal override void CreateResponse()
        {
            Response = new GetProfileResponse();
        }
    }

    class GetProfileResponse : AmazonDriveResponse
    {
        public AmazonProfile Profile { get { return Read<AmazonProfile>(); } }
    }

    class GetQuotaRequest : AmazonDriveRequest
    {
        public GetQuotaRequest(AmazonDriveStatus status)
            : base(status, null, RequestPriority.Realtime)
        {
            Uri = FormatDriveServerUri() + "account/quota";
        }

        internal override void CreateResponse()
        {
            Response = new GetQuotaResponse();
        }
    }

    class GetQuotaResponse : AmazonDriveResponse
    {
        public AmazonQuota Quota { get { return Read<AmazonQuota>(); } }
    }

    /// <summary>
    /// Lists nodes: the root, a page of a folder's children from startToken, or its children
    /// whose name matches.
    /// </summary>
    class ListNodesRequest : AmazonDriveRequest
    {
        private ListNodesRequest(AmazonDriveStatus status, RequestPriority priority)
            : base(status, null, priority)
        {
        }

        public static ListNodesRequest CreateRootRequest(AmazonDriveStatus status, RequestPriority priority)
        {
            var request = new ListNodesRequest(status, priority);
            // isRoot:true makes the listing return only the root node.
            request.Uri = AppendQueryParameter(request.FormatDriveServerUri() + "nodes", "filters", "isRoot:true");
            return request;
        }

        public static ListNodesRequest CreateChildrenRequest(AmazonDriveStatus status, string folderId, int limit, string startToken, RequestPriority priority)
        {
            var request = new ListNodesRequest(status, priority);
            // Without startToken the first page is listed. The NextToken of a NodeList is passed
            // back here to read the next page.
            request.Uri = AppendQueryParameter(request.FormatDriveServerUri() + "nodes/" + folderId + "/children", "limit", limit.ToString());
            if (startToken != null)
            {
                request.Uri = AppendQueryParameter(request.Uri, "startToken", startToken);
            }
            return request;
        }

        /// <summary>
        /// In a filter value, a backslash escapes each character that is not a letter or digit.
        /// </summary>
        public static ListNodesRequest CreateFindRequest(AmazonDriveStatus status, string folderId, string name, RequestPriority priority)
        {
            var escaped = new StringBuilder();
            foreach (var c in name)
            {
                // For example, the name "a b.txt" becomes a\ b\.txt. Letters and digits in any
                // script are left as they are.
                escaped.Append(char.IsLetterOrDigit(c) ? c.ToString() : "\\" + c);
            }
            var request = new ListNodesRequest(status, priority);
            request.Uri = AppendQueryParameter(request.FormatDriveServerUri() + "nodes/" + folderId + "/children", "filters", "name:" + escaped);
            return request;
        }

        internal override void CreateResponse()
        {
            Response = new ListNodesResponse();
        }
    }

    class ListNodesResponse : AmazonDriveResponse
    {
        public NodeList NodeList { get { return Read<NodeList>(); } }
    }

    /// <summary>
    /// Reads a node by id, or creates a folder.
    /// </summary>
    class NodeRequest : AmazonDriveRequest
    {
        /// <summary>
        /// Stays null when the constructor that reads a node by id is used.
        /// </summary>
        private JObject folder;

        public NodeRequest(AmazonDriveStatus status, string nodeId, RequestPriority priority)
            : base(status, null, priority)
        {
            Uri = FormatDriveServerUri() + "nodes/" + nodeId;
        }

        public NodeRequest(AmazonDriveStatus status, string name, string parentId, RequestPriority priority)
            : base(status, null, priority, "post")
        {
            Uri = FormatDriveServerUri() + "nodes";
            // A new folder is given exactly one parent, the folder passed in.
            folder = new JObject { ["name"] = name, ["kind"] = "FOLDER", ["parents"] = new JArray(parentId) };
        }

        protected override JObject CreateRequestBody()
        {
            return folder;
        }

        internal override void CreateResponse()
        {
            Response = new NodeResponse();
        }
    }

    class NodeResponse : AmazonDriveResponse
    {
        public AmazonNode Node { get { return Read<AmazonNode>(); } }
    }

    /// <summary>
    /// Creates a file with its content (POST nodes, multipart: metadata, then content), or
    /// replaces an existing file's content (PUT nodes/{id}/content).
    /// </summary>
    class UploadFileRequest : AmazonDriveRequest
    {
        /// <summary>
        /// A byte order mark would put bytes before the first boundary, so the encoder writes none.
        /// </summary>
        private static readonly Encoding utf8 = new UTF8Encoding(false);

        public UploadFileRequest(AmazonDriveStatus status, string name, string parentId, string contentType, Stream stream, RequestPriority priority)
            : base(status, ContentServerUri + "nodes", priority, "post", null)
        {
            var metadata = new JObject { ["name"] = name, ["kind"] = "FILE", ["parents"] = new JArray(parentId) };
            SetBody(metadata.ToString(Formatting.None), name, contentType, stream);
        }

        /// <summary>
        /// Replaces the content of an existing node. Only the content part is sent, and "content"
        /// is used as its file name.
        /// </summary>
        public UploadFileRequest(AmazonDriveStatus status, string cloudId, string contentType, Stream stream, RequestPriority priority)
            : base(status, ContentServerUri + "nodes/" + cloudId + "/content", priority, "put", null)
        {
            SetBody(null, "content", contentType, stream);
        }

        private void SetBody(string metadata, string name, string contentType, Stream stream)
        {
            // The boundary is 32 hex digits from a new GUID, so it is unlikely to appear inside
            // the uploaded bytes.
            var boundary = Guid.NewGuid().ToString("N");
            var head = new StringBuilder();
            if (metadata != null)
            {
                // When creating a file, the metadata part has to come before the content part.
                head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"metadata\"\r\n\r\n{1}\r\n", boundary, metadata);
            }
            // Quotes in the name become %22 so that they cannot end the quoted filename value. A
            // null contentType is sent as application/octet-stream.
            head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"content\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",
                boundary, name.Replace("\"", "%22"), contentType ?? "application/octet-stream");
            // The caller's stream sits between the header and the closing boundary. HttpConnection
            // reads it from its current position, without copying it into memory first.
            RequestStreams = new StreamCollection(new MemoryStream(utf8.GetBytes(head.ToString())), stream,
                new MemoryStream(utf8.GetBytes("\r\n--" + boundary + "--\r\n")));
            // The constructors pass a null content type to the base, so this header is what gives
            // the boundary. HttpConnection applies a Content-Type header through the request's
            // ContentType property.
            requestHeaders.Add(new KeyValuePair<string, string>("Content-Type", "multipart/form-data; boundary=" + boundary));
        }

        internal override void CreateResponse()
        {
            // Both creating and replacing content reply with the node, so NodeResponse reads it.
            Response = new NodeResponse();
        }
    }

    /// <summary>
    /// GETs a file's content from its address.
    /// </summary>
    class DownloadFileRequest : AmazonDriveRequest
    {
        /// <summary>
        /// fileUri is the whole address of the content, used as it is given.
        /// </summary>
        public DownloadFileRequest(AmazonDriveStatus status, string fileUri, RequestPriority priority)
            : base(status, fileUri, priority)
        {
        }

        internal override void CreateResponse()
        {
            Response = new DownloadFileResponse();
        }
    }

    class DownloadFileResponse : AmazonDriveResponse
    {
        public Stream PartDataStream { get { return ResponseStream; } }

        protected override void ReportProgressing(long sended, long total, int latestSize)
        {
            // The part is reported through the base first, and CleanResponseStream runs only after
            // that, once for each part.
            base.ReportProgressing(sended, total, latestSize);
            CleanResponseStream();
        }
    }
}
