/*
 * Builds requests to the storage host that PogoStatus names, choosing a raw stream, a JSON body or
 * no body. Authorization is added from PogoStatus when Encode runs, not at construction, so a
 * token updated after the request was created is still the one sent. Replies are read by
 * EllemexResponse unless a subclass overrides CreateResponse.
 */
using System.Collections.Generic;
using System.IO;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Ellemex;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    /// <summary>
    /// A request to the storage host. It carries the storage token from PogoStatus, and a body from
    /// RequestStream or else from CreateRequestBody.
    /// </summary>
    internal class EllemexStorageRequest : Request
    {
        private readonly string method;

        public EllemexStorageRequest(RequestPriority priority, string method)
            : base(priority)
        {
            this.method = method;
        }

        public Stream RequestStream { get; set; }

        protected virtual JObject CreateRequestBody()
        {
            return null;
        }

        internal override void Encode()
        {
            // Called even when RequestStream is set, in which case its result goes unused.
            var body = CreateRequestBody();
            if (RequestStream != null)
            {
                // Sends from the stream's current position to its end; a 1000-byte stream at
                // position 200 sends 800 bytes.
                HttpRequest = new StreamRequest(Uri, method, "application/octet-stream", new[] { RequestStream }, RequestStream.Length - RequestStream.Position);
            }
            else if (body != null)
            {
                HttpRequest = new JSonRequest(Uri, body, method);
            }
            else
            {
                HttpRequest = new HttpRequest(Uri, method);
            }
            // Works on a copy so the Authorization header never enters requestHeaders, and
            // encoding twice does not add it twice.
            var headers = new List<KeyValuePair<string, string>>(requestHeaders);
            if (PogoStatus.Instance.Token != null)
            {
                // Sends "TokenType Token"; for example, "Bearer" and "t" give "Bearer t".
                headers.Add(new KeyValuePair<string, string>(EllemexRequest.AuthorizationKey,
                    string.Format("{0} {1}", PogoStatus.Instance.TokenType, PogoStatus.Instance.Token)));
            }
            HttpRequest.Headers = headers;
        }

        internal override void CreateResponse()
        {
            Response = new EllemexResponse();
        }
    }
}
