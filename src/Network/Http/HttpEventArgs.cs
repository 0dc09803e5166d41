/*
 * Defines the argument objects passed with HTTP events: a request, proxy credentials, a progress
 * position and a ready state.
 */
using System;
using System.Security;

using Newtonsoft.Json;

using BackItUp.Network.Common;

namespace BackItUp.Network.Http
{
    class HttpEventArgs : EventArgs
    {
        /// <summary>
        /// Only the constructor sets this.
        /// </summary>
        public HttpRequest Request { get; private set; }

        public HttpEventArgs(HttpRequest request)
        {
            Request = request;
        }
    }

    class ProxyAuthRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other argument classes, every property here has a public setter and no
        /// constructor fills them.
        /// </summary>
        public String ProxyUri { get; set; }
        public String ProxyName { get; set; }
        public String ProxyUserName { get; set; }
        /// <summary>
        /// The password is held as a SecureString rather than a plain string.
        /// </summary>
        public SecureString ProxyPassword { get; set; }
    }

    class HttpProgressEventArgs : EventArgs
    {
        public long Offset { get; private set; }
        public long Total { get; private set; }
        public int LatestSize { get; private set; }

        public HttpProgressEventArgs(long offset, long total, int latestSize)
        {
            Offset = offset;
            Total = total;
            LatestSize = latestSize;
        }
    }

    class HttpReadyEventArgs : EventArgs
    {
        public ReadyState State { get; private set; }

        public HttpReadyEventArgs(ReadyState state)
        {
            State = state;
        }
    }
}
