// Part of the stand-in server (see StubServer.cs): one request as the services see it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    /// <summary>
    /// A request sent to http://127.0.0.1:PORT/HOST/PATH?QUERY, split into the host it was meant for,
    /// its path and its query, with the ways to answer it.
    /// </summary>
    public class Exchange
    {
        private readonly HttpListenerContext context;
        private byte[] body;

        public Exchange(HttpListenerContext context)
        {
            this.context = context;
            var path = context.Request.Url.AbsolutePath;
            int slash = path.IndexOf('/', 1);
            Host = slash < 0 ? path.Substring(1) : path.Substring(1, slash - 1);
            Path = slash < 0 ? "/" : Uri.UnescapeDataString(path.Substring(slash));
            Query = HttpUtility.ParseQueryString(context.Request.Url.Query);
        }

        public string Host { get; private set; }
        public string Path { get; private set; }
        public NameValueCollection Query { get; private set; }
        public string Method { get { return context.Request.HttpMethod; } }

        public string Header(string name)
        {
            return context.Request.Headers[name];
        }

        public byte[] Body
        {
            get
            {
                if (body == null)
                {
                    var memory = new MemoryStream();
                    context.Request.InputStream.CopyTo(memory);
                    if (memory.Length < context.Request.ContentLength64)
                    {
                        throw new IOException("The request ended before its body did");
                    }
                    body = memory.ToArray();
                }
                return body;
            }
        }

        public JObject Json
        {
            get
            {
                var text = Encoding.UTF8.GetString(Body);
                if (string.IsNullOrWhiteSpace(text))
                {
                    return new JObject();
                }
                // Dates are left as strings, so fields such as tos and modifiedDate reach the
                // services exactly as sent instead of being turned into DateTime values by
                // Json.NET.
                var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
                return JObject.Load(reader);
            }
        }

        /// <summary>
        /// The fields of a form-encoded body.
        /// </summary>
        public NameValueCollection Form
        {
            get { return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body)); }
        }

        public void Reply(int status, JObject json, params string[] headers)
        {
            Send(status, Encoding.UTF8.GetBytes(json.ToString()), "application/json; charset=utf-8", headers);
        }

        public void Send(int status, byte[] data, string contentType, params string[] headers)
        {
            var response = context.Response;
            response.StatusCode = status;
            foreach (var header in headers)
            {
                int colon = header.IndexOf(':');
                response.AddHeader(header.Substring(0, colon), header.Substring(colon + 1).Trim());
            }
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.OutputStream.Close();
        }
    }
}
