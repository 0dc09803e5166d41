using System;
using System.IO;
using System.Threading;
using BackItUp.Network.Common;
using BackItUp.Network.Http;

namespace BackItUp.Network.Requesting
{
    /// <summary>
    /// The outcome of a Request. Callers attach OnReady and then set Context; the queue starts the
    /// exchange once Context is set, so no event is raised before its handler is attached.
    /// </summary>
    internal class Response
    {
        private static readonly TimeSpan contextWait = TimeSpan.FromSeconds(5);
        private readonly ManualResetEventSlim contextSet = new ManualResetEventSlim();
        private object context;

        public object Context
        {
            get { return context; }
            set
            {
                context = value;
                if (value != null)
                {
                    contextSet.Set();
                }
            }
        }

        public event EventHandler<ReadyEventArgs> OnReady;

        /// <summary>
        /// Download progress; the sender is the response and the part is in ResponseStream.
        /// </summary>
        public event EventHandler<ProgressEventArgs> OnProgressing;

        public bool IsSucceeded { get; protected set; }

        public Exception Exception { get; protected set; }

        public HttpResponse HttpResponse { get; private set; }

        /// <summary>
        /// The part of the reply's body received last, while OnProgressing is raised.
        /// </summary>
        protected Stream ResponseStream { get; private set; }

        internal virtual void Decode()
        {
            IsSucceeded = (int)HttpResponse.StatusCode < 300;
        }

        /// <summary>
        /// Called when the exchange threw; Exception holds what it threw.
        /// </summary>
        protected virtual void ExplainException()
        {
            IsSucceeded = false;
        }

        protected virtual void ReportProgressing(long sended, long total, int latestSize)
        {
            OnProgressing?.Invoke(this, new ProgressEventArgs(sended, total, latestSize));
        }

        protected void CleanResponseStream()
        {
            ResponseStream = null;
        }

        /// <summary>
        /// A header of the reply, or null.
        /// </summary>
        public string GetResponseHeader(string name)
        {
            return HttpResponse == null ? null : HttpResponse.Headers[name];
        }

        internal void WaitForContext()
        {
            contextSet.Wait(contextWait);
        }

        internal void Complete(HttpResponse httpResponse)
        {
            HttpResponse = httpResponse;
            Decode();
        }

        internal void Fail(Exception exception)
        {
            Exception = exception;
            ExplainException();
        }

        internal void ReceivePart(byte[] part, long received, long total)
        {
            ResponseStream = new MemoryStream(part);
            ReportProgressing(received, total, part.Length);
        }

        internal void ReportReady(ReadyState state)
        {
            OnReady?.Invoke(this, new ReadyEventArgs(state));
        }
    }
}
