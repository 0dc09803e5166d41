using System.Net;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Http
{
    /// <summary>
    /// The status and headers of a reply, also of a 4xx or 5xx one.
    /// </summary>
    internal class HttpResponse
    {
        public HttpResponse(HttpWebResponse originalResponse)
        {
            OriginalResponse = originalResponse;
            StatusCode = originalResponse.StatusCode;
            Headers = originalResponse.Headers;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public HttpWebResponse OriginalResponse { get; private set; }

        public WebHeaderCollection Headers { get; private set; }
    }

    /// <summary>
    /// A reply whose body is JSON; Object is null when the body is empty or not an object.
    /// </summary>
    internal class JSonResponse : HttpResponse
    {
        public JSonResponse(HttpWebResponse originalResponse, JObject obj)
            : base(originalResponse)
        {
            Object = obj;
        }

        public JObject Object { get; private set; }
    }
}
