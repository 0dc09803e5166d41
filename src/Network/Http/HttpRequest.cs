using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Http
{
    /// <summary>
    /// One HTTP exchange to send: address, method, headers and an optional body made of streams
    /// that are sent one after another.
    /// </summary>
    internal class HttpRequest
    {
        public HttpRequest(string uri, string method)
        {
            Uri = uri;
            Method = method;
        }

        public string Uri { get; private set; }

        public string Method { get; private set; }

        public IEnumerable<KeyValuePair<string, string>> Headers { get; set; }

        public string ContentType { get; protected set; }

        public IList<Stream> Body { get; protected set; }

        /// <summary>
        /// How many bytes of Body are sent, read from each stream's current position.
        /// </summary>
        public long BodyLength { get; protected set; }
    }

    internal class JSonRequest : HttpRequest
    {
        public JSonRequest(string uri, JObject body, string method)
            : base(uri, method)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            ContentType = "application/json";
            Body = new Stream[] { new MemoryStream(bytes) };
            BodyLength = bytes.Length;
        }
    }

    internal class StreamRequest : HttpRequest
    {
        public StreamRequest(string uri, string method, string contentType, IList<Stream> body, long bodyLength)
            : base(uri, method)
        {
            ContentType = contentType;
            Body = body;
            BodyLength = bodyLength;
        }
    }

    internal static class HttpHeaderHelper
    {
        /// <summary>
        /// Splits "Name: value" into its name and value; null when there is no colon.
        /// </summary>
        public static KeyValuePair<string, string>? SplitHeader(string header)
        {
            int colon = header == null ? -1 : header.IndexOf(':');
            if (colon < 0)
            {
                return null;
            }
            return new KeyValuePair<string, string>(header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
        }
    }
}
