/*
 * Builds requests to a cloud drive's REST API and reads their HTTP status. The constructor stores
 * the drive status and addresses and adds an Authorization header from GetToken. Encode runs later
 * and chooses the body: RequestStreams, sent as StreamLength bytes, comes first, then a JSON body
 * from CreateRequestBody, then no body. DriveBaseResponse copies the status code and counts
 * anything below 300 as success. Subclasses supply GetToken and may override CreateRequestBody.
 */
using System;
using System.Linq;
using BackItUp.Network.Http;
using BackItUp.OnlineService.Common;
using BackItUp.OnlineService.Requesting.DriveBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.DriveBase
{
    /// <summary>
    /// A request to a cloud drive's REST API. It carries the drive's token as Authorization, and a
    /// body from RequestStreams or else from CreateRequestBody.
    /// </summary>
    internal abstract class DriveBaseRequest : Request
    {
        private const string AuthorizationKey = "Authorization";

        /// <summary>
        /// Writes JSON without null-valued properties; the one static instance is shared by all
        /// users of the type.
        /// </summary>
        public static JsonSerializer jsonSerializeIgnoreNull = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };

        protected DriveBaseStatus driveStatus;
        private string driveServerUri;
        private string apiServerUri;
        private string method;
        private string contentType;
        private long? streamLength;

        public DriveBaseRequest(DriveBaseStatus status, string driveServerUri, string apiServerUri, RequestPriority priority,
            string method, string contentType)
            : base(priority)
        {
            driveStatus = status;
            this.driveServerUri = driveServerUri;
            this.apiServerUri = apiServerUri;
            this.method = method;
            this.contentType = contentType;
            // GetToken runs from this base constructor, before any derived constructor body, so it
            // can use driveStatus (set just above) but not fields a subclass sets itself.
            var token = GetToken();
            if (!string.IsNullOrWhiteSpace(token))
            {
                requestHeaders.Add(new System.Collections.Generic.KeyValuePair<string, string>(AuthorizationKey, token));
            }
        }

        /// <summary>
        /// The drive's base address, with prefix in its {0} slot.
        /// </summary>
        public string FormatDriveServerUri(string prefix = null)
        {
            // A null prefix formats as empty, so with driveServerUri "{0}/v1" the prefix "abc"
            // gives "abc/v1" and null gives "/v1".
            return string.Format(driveServerUri, prefix);
        }

        public string GetApiServerUri()
        {
            return apiServerUri;
        }

        /// <summary>
        /// The Authorization value; empty sends none.
        /// </summary>
        protected abstract string GetToken();

        public void RemoveAuthorizationHeader()
        {
            // Must run before Encode, which hands requestHeaders to the HttpRequest.
            requestHeaders.RemoveAll(header => header.Key == AuthorizationKey);
        }

        public StreamCollection RequestStreams { get; set; }

        /// <summary>
        /// How many bytes of RequestStreams are sent; by default all from their current positions.
        /// </summary>
        public long StreamLength
        {
            // Without an assigned length this sums each stream's remaining bytes, so
            // RequestStreams must then be set; two 100-byte streams at positions 0 and 40 give 100
            // + 60 = 160.
            get { return streamLength ?? RequestStreams.Streams.Sum(stream => stream.Length - stream.Position); }
            set { streamLength = value; }
        }

        protected virtual JObject CreateRequestBody()
        {
            return null;
        }

        public static string AppendQueryParameter(string uri, string name, string value)
        {
            // Uses "&" when uri already holds a "?"; for example, ("a?x=1", "q", "b c") gives
            // "a?x=1&q=b%20c".
            return uri + (uri.Contains("?") ? "&" : "?") + System.Uri.EscapeDataString(name) + "=" + System.Uri.EscapeDataString(value);
        }

        internal override void Encode()
        {
            JObject body;
            // When streams are set, CreateRequestBody is never called, because the body is fetched
            // only inside the else-if condition.
            if (RequestStreams != null)
            {
                HttpRequest = new StreamRequest(Uri, method, contentType, RequestStreams.Streams, StreamLength);
            }
            else if ((body = CreateRequestBody()) != null)
            {
                HttpRequest = new JSonRequest(Uri, body, method);
            }
            else
            {
                HttpRequest = new HttpRequest(Uri, method);
            }
            // Assigns the same list object, not a copy.
            HttpRequest.Headers = requestHeaders;
        }
    }

    /// <summary>
    /// A cloud drive's reply; Code is its HTTP status.
    /// </summary>
    internal class DriveBaseResponse : Response
    {
        public DriveBaseResponse(object context)
        {
            Context = context;
        }

        public int Code { get; protected set; }

        internal override void Decode()
        {
            Code = (int)HttpResponse.StatusCode;
            // For example, 204 succeeds while 304 and 404 fail; codes below 200 also count as
            // success.
            IsSucceeded = Code < 300;
        }
    }
}
