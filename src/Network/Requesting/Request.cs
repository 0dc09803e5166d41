using System;
using System.Collections.Generic;
using BackItUp.Network.Http;

namespace BackItUp.Network.Requesting
{
    public enum RequestPriority
    {
        Low,
        Normal,
        High,
        Realtime
    }

    /// <summary>
    /// One call to a service. Encode builds the HTTP exchange; the queue runs it and hands the
    /// reply to the Response that CreateResponse made.
    /// </summary>
    internal class Request
    {
        protected List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();

        public Request(RequestPriority priority)
        {
            Priority = priority;
        }

        public RequestPriority Priority { get; private set; }

        public string Uri { get; set; }

        public HttpRequest HttpRequest { get; protected set; }

        public Response Response { get; protected set; }

        /// <summary>
        /// Upload progress of the request's body; the sender is the request.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OnProgressing;

        /// <summary>
        /// By default a plain GET with the request's headers.
        /// </summary>
        internal virtual void Encode()
        {
            HttpRequest = new HttpRequest(Uri, "get") { Headers = requestHeaders };
        }

        internal virtual void CreateResponse()
        {
            Response = new Response();
        }

        internal void ReportProgressing(long sended, long total, int latestSize)
        {
            OnProgressing?.Invoke(this, new ProgressEventArgs(sended, total, latestSize));
        }
    }

    public class ReadyEventArgs : EventArgs
    {
        public ReadyEventArgs(BackItUp.Network.Common.ReadyState state)
        {
            State = state;
        }

        public BackItUp.Network.Common.ReadyState State { get; private set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long sended, long total, int latestSize)
        {
            Sended = sended;
            Total = total;
            LatestSize = latestSize;
        }

        public long Sended { get; private set; }

        public long Total { get; private set; }

        public int LatestSize { get; private set; }
    }
}
