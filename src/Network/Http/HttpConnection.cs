/*
 * Sends one request and reads its reply. Send calls SendOnce, and if a proxy answers 407 it asks a
 * ProxyAuthRequired handler for credentials, rewinds the body streams and sends once more.
 * SendOnce builds the HttpWebRequest, streams the body through WriteBody and hands the reply to
 * ReadResponse, which parses JSON or passes a successful body on in parts. webRequest holds the
 * request in flight, so Abort can stop it from another thread, and isAborted stops any later
 * attempt from starting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Http
{
    /// <summary>
    /// Sends one HttpRequest through the system's proxy and reads its reply. A JSON reply is read
    /// whole; the body of any other successful reply is handed over part by part through Receiving.
    /// When the setting BACKITUP_SERVER is set, https://HOST/PATH?QUERY goes to
    /// $BACKITUP_SERVER/HOST/PATH?QUERY instead.
    /// </summary>
    internal class HttpConnection
    {
        private const string ServerSetting = "BACKITUP_SERVER";
        private const string Https = "https://";
        /// <summary>
        /// The size of each read and write, and so the largest count a Sending or Receiving event
        /// carries.
        /// </summary>
        private const int PartSize = 64 * 1024;

        private HttpWebRequest webRequest;
        /// <summary>
        /// Set by Abort, which may run on another thread. It stays set, so every later SendOnce on
        /// this connection throws.
        /// </summary>
        private volatile bool isAborted;

        /// <summary>
        /// Raised after each part of the body is sent.
        /// </summary>
        public event EventHandler<HttpProgressEventArgs> Sending;

        /// <summary>
        /// Raised for each part of the reply's body; the part is in PartData.
        /// </summary>
        public event EventHandler<HttpProgressEventArgs> Receiving;

        /// <summary>
        /// Raised once when the proxy answers 407; the handler fills in the credentials to send the
        /// request again with.
        /// </summary>
        public event EventHandler<ProxyAuthRequiredEventArgs> ProxyAuthRequired;

        /// <summary>
        /// A new array for each part, replaced by the next part, so a Receiving handler has to use
        /// or copy it before it returns.
        /// </summary>
        public byte[] PartData { get; private set; }

        /// <summary>
        /// Sent (Basic) to the proxy with each request that goes through one.
        /// </summary>
        public NetworkCredential ProxyCredentials { get; set; }

        private static string MapUri(string uri)
        {
            string server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrEmpty(server) || !uri.StartsWith(Https, StringComparison.OrdinalIgnoreCase))
            {
                return uri;
            }
            return server.TrimEnd('/') + "/" + uri.Substring(Https.Length);
        }

        public HttpResponse Send(HttpRequest request)
        {
            // The body streams' positions are saved before the first attempt, because a retry
            // after 407 has to send the same bytes again from where the first attempt began.
            var startPositions = request.Body == null ? null : request.Body.Select(stream => stream.Position).ToArray();
            var response = SendOnce(request);
            // The 407 is returned as it is when no handler is attached. ProxyAuthRequired is
            // raised at most once per Send.
            if (response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired || ProxyAuthRequired == null)
            {
                return response;
            }

            var proxyUri = GetProxyUri(webRequest);
            var args = new ProxyAuthRequiredEventArgs { ProxyUri = proxyUri.AbsoluteUri, ProxyName = proxyUri.Host };
            ProxyAuthRequired(this, args);
            // When the handler gives no user name or password, the 407 reply goes back to the
            // caller.
            if (string.IsNullOrEmpty(args.ProxyUserName) || args.ProxyPassword == null || args.ProxyPassword.Length == 0)
            {
                return response;
            }
            // Kept on the connection, so later requests through a proxy send these credentials
            // without another 407.
            ProxyCredentials = new NetworkCredential(args.ProxyUserName, args.ProxyPassword);
            for (int i = 0; startPositions != null && i < startPositions.Length; i++)
            {
                request.Body[i].Position = startPositions[i];
            }
            return SendOnce(request);
        }

        public void Abort()
        {
            isAborted = true;
            var current = webRequest;
            if (current != null)
            {
                current.Abort();
            }
        }

        private static Uri GetProxyUri(HttpWebRequest request)
        {
            return request.Proxy == null ? request.RequestUri : request.Proxy.GetProxy(request.RequestUri);
        }

        private HttpResponse SendOnce(HttpRequest request)
        {
            // webRequest is assigned before isAborted is checked. If Abort ran earlier, the check
            // throws; if it runs after, it aborts this new request. Either way the request does
            // not go on.
            webRequest = (HttpWebRequest)WebRequest.Create(MapUri(request.Uri));
            if (isAborted)
            {
                throw new WebException("The request was aborted", WebExceptionStatus.RequestCanceled);
            }
            webRequest.Method = request.Method.ToUpperInvariant();
            // GetProxy returns the destination itself when the request bypasses the proxy, so the
            // header is sent only when a proxy is in the path.
            if (ProxyCredentials != null && GetProxyUri(webRequest) != webRequest.RequestUri)
            {
                webRequest.Headers.Add("Proxy-Authorization", "Basic " +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(ProxyCredentials.UserName + ":" + ProxyCredentials.Password)));
            }
            if (request.ContentType != null)
            {
                webRequest.ContentType = request.ContentType;
            }
            foreach (var header in request.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, string>>())
            {
                // Content-Length is skipped because WriteBody sets it from BodyLength.
                // Content-Type must be set through the property, because HttpWebRequest does not
                // accept it through Headers.Add. A Content-Type header replaces
                // request.ContentType, because the loop runs after it.
                if (header.Value == null || string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    webRequest.ContentType = header.Value;
                }
                else
                {
                    webRequest.Headers.Add(header.Key, header.Value);
                }
            }
            if (request.Body != null)
            {
                WriteBody(request);
            }

            HttpWebResponse webResponse;
            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse && !isAborted)
            {
                webResponse = (HttpWebResponse)ex.Response;
            }
            // Only the body is closed, so that the reply's status stays readable.
            return ReadResponse(webResponse);
        }

        private void WriteBody(HttpRequest request)
        {
            // With buffering off, the body is streamed from the source streams and not held in
            // memory. HttpWebRequest then needs ContentLength set before the write stream is
            // opened.
            webRequest.AllowWriteStreamBuffering = false;
            webRequest.ContentLength = request.BodyLength;
            var buffer = new byte[PartSize];
            long sent = 0;
            using (var output = webRequest.GetRequestStream())
            {
                foreach (var stream in request.Body)
                {
                    int count;
                    // Each stream is read from its current position until it returns 0, then the
                    // next one is read. No more than BodyLength bytes are sent in all. For
                    // example, with BodyLength 100000 and a first stream of 70000 bytes, the reads
                    // take 65536, 4464, then 30000 bytes from the second stream. Each count is at
                    // most 65536, so the cast to int cannot overflow.
                    while (sent < request.BodyLength && (count = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, request.BodyLength - sent))) > 0)
                    {
                        output.Write(buffer, 0, count);
                        sent += count;
                        Sending?.Invoke(this, new HttpProgressEventArgs(sent, request.BodyLength, count));
                    }
                }
            }
        }

        private HttpResponse ReadResponse(HttpWebResponse webResponse)
        {
            using (var body = webResponse.GetResponseStream())
            {
                // Any content type that contains "json", such as application/json with a charset,
                // is read as JSON, whatever its status.
                if (webResponse.ContentType != null && webResponse.ContentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string text = new StreamReader(body, Encoding.UTF8).ReadToEnd();
                    JObject obj = null;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // DateParseHandling.None keeps date text as strings in the tree. Types
                        // such as AmazonNode convert it only when they are read from the object.
                        var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
                        // A JSON array or a single value gives a null Object; an empty body is not
                        // parsed at all.
                        obj = JToken.ReadFrom(reader) as JObject;
                    }
                    return new JSonResponse(webResponse, obj);
                }
                // The body of a non-JSON reply is passed on only for statuses below 300. Other
                // bodies are closed without being read.
                if ((int)webResponse.StatusCode < 300)
                {
                    var buffer = new byte[PartSize];
                    long received = 0;
                    int count;
                    while ((count = body.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received += count;
                        PartData = new byte[count];
                        Buffer.BlockCopy(buffer, 0, PartData, 0, count);
                        // The total is the reply's ContentLength, which HttpWebResponse gives as
                        // -1 when the server sends none.
                        Receiving?.Invoke(this, new HttpProgressEventArgs(received, webResponse.ContentLength, count));
                    }
                }
                return new HttpResponse(webResponse);
            }
        }
    }
}
