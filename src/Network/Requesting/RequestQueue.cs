/*
 * Runs requests through one background worker thread per queue. AddRequest adds to pending and
 * pulses the worker. Work waits for pending work, takes the highest-priority request, records it
 * as running with a fresh HttpConnection, and calls Execute outside the lock. Execute encodes,
 * wires events, sends, and reports Success, Failed, or Cancelled when CancelRequest aborted it
 * meanwhile. The fields pending, running, runningConnection and isRunningCancelled are shared
 * between callers' threads and the worker and are touched under locker in Work, Execute and
 * CancelRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.NLogger;
using BackItUp.OnlineService;

namespace BackItUp.Network.Requesting
{
    /// <summary>
    /// Runs queued requests one at a time on its own thread, higher priority first and in the
    /// order they came within a priority.
    /// </summary>
    public class RequestQueue
    {
        private readonly object locker = new object();
        private readonly List<Request> pending = new List<Request>();
        private Request running;
        private HttpConnection runningConnection;
        private bool isRunningCancelled;
        /// <summary>
        /// Read whenever Work makes a connection, so new credentials apply only to requests taken
        /// after they are set.
        /// </summary>
        private NetworkCredential proxyCredentials;

        public RequestQueue()
        {
            // A background thread does not keep the process alive; its loop has no exit.
            var worker = new Thread(Work) { IsBackground = true, Name = "RequestQueue" };
            worker.Start();
        }

        /// <summary>
        /// Raised on the queue's thread when a proxy asks for credentials; the handler fills them
        /// in.
        /// </summary>
        public event EventHandler<ProxyAuthorizationRequiredEventArgs> ProxyAuthRequired;

        /// <summary>
        /// The proxy credentials of every later request of this queue.
        /// </summary>
        public void SetProxyAuth(string userName, SecureString password)
        {
            proxyCredentials = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Creates the request's response at once and queues the request.
        /// </summary>
        internal void AddRequest(Request request)
        {
            // The response exists before queuing so that CancelRequest can fail it while the
            // request is still pending.
            request.CreateResponse();
            lock (locker)
            {
                pending.Add(request);
                // Wakes the worker if it is blocked in Monitor.Wait.
                Monitor.Pulse(locker);
            }
        }

        /// <summary>
        /// A queued request is dropped and a running one aborted; both report Cancelled.
        /// </summary>
        internal void CancelRequest(Request request)
        {
            lock (locker)
            {
                if (running == request)
                {
                    // The flag is set before the abort, so Execute reports Cancelled whatever
                    // exception the abort causes.
                    isRunningCancelled = true;
                    runningConnection.Abort();
                    return;
                }
                // Not found means it already ran or was never added; nothing is reported then.
                if (!pending.Remove(request))
                {
                    return;
                }
            }
            request.Response.Fail(new WebException("The request was cancelled", WebExceptionStatus.RequestCanceled));
            Report(request, ReadyState.Cancelled);
        }

        private void Work()
        {
            while (true)
            {
                Request request;
                HttpConnection connection;
                lock (locker)
                {
                    // Loops so the worker checks again after each wake-up.
                    while (pending.Count == 0)
                    {
                        Monitor.Wait(locker);
                    }
                    // OrderByDescending is stable, so among equal priorities the earliest added
                    // wins; from [Normal A, High B, High C] it picks B.
                    request = pending.OrderByDescending(item => item.Priority).First();
                    pending.Remove(request);
                    running = request;
                    isRunningCancelled = false;
                    connection = new HttpConnection { ProxyCredentials = proxyCredentials };
                    runningConnection = connection;
                }
                Execute(request, connection);
            }
        }

        private void Execute(Request request, HttpConnection connection)
        {
            ReadyState state;
            // Runs on the single worker, so while it blocks every later request waits too.
            request.Response.WaitForContext();
            try
            {
                request.Encode();
                connection.Sending += (sender, e) => request.ReportProgressing(e.Offset, e.Total, e.LatestSize);
                connection.Receiving += (sender, e) => request.Response.ReceivePart(connection.PartData, e.Offset, e.Total);
                connection.ProxyAuthRequired += OnProxyAuthRequired;
                // Send blocks until the exchange ends or fails.
                request.Response.Complete(connection.Send(request.HttpRequest));
                state = request.Response.IsSucceeded ? ReadyState.Success : ReadyState.Failed;
            }
            catch (Exception ex)
            {
                LogHelper.OnlineLogger.InfoFormat("Request {0} failed: {1}", request.Uri, ex.Message);
                request.Response.Fail(ex);
                state = ReadyState.Failed;
            }
            lock (locker)
            {
                // Cancellation overrides the outcome even when the send finished first.
                if (isRunningCancelled)
                {
                    state = ReadyState.Cancelled;
                }
                running = null;
                runningConnection = null;
            }
            // Reported after running is cleared, so a handler that cancels this request finds it
            // neither running nor pending.
            Report(request, state);
        }

        private static void Report(Request request, ReadyState state)
        {
            // Handler exceptions are logged so the worker thread survives them.
            try
            {
                request.Response.ReportReady(state);
            }
            catch (Exception ex)
            {
                LogHelper.OnlineLogger.Error("Ready handler failed: " + ex);
            }
        }

        private void OnProxyAuthRequired(object sender, ProxyAuthRequiredEventArgs e)
        {
            var handler = ProxyAuthRequired;
            if (handler == null)
            {
                return;
            }
            var args = new ProxyAuthorizationRequiredEventArgs { ProxyUri = e.ProxyUri, ProxyName = e.ProxyName };
            handler(this, args);
            e.ProxyUserName = args.ProxyUserName;
            e.ProxyPassword = args.ProxyPassword;
            // Credentials are kept for later requests only when both a user name and a non-empty
            // password come back.
            if (!string.IsNullOrEmpty(args.ProxyUserName) && args.ProxyPassword != null && args.ProxyPassword.Length != 0)
            {
                SetProxyAuth(args.ProxyUserName, args.ProxyPassword);
            }
        }
    }

    internal static class RequestQueueFactory
    {
        /// <summary>
        /// The one queue shared by the library's own service.
        /// </summary>
        public static RequestQueue EllemexInstance { get; } = new RequestQueue();

        public static RequestQueue CreateRequestQueue()
        {
            return new RequestQueue();
        }
    }
}
