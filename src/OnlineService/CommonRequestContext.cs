/*
 * State objects carried through asynchronous requests. One ties a typed request to its local path,
 * stream, target cloud file and callbacks; the other ties a single callback to caller data.
 */
using System;
using System.IO;
using BackItUp.Network.Requesting;

namespace BackItUp.OnlineService
{
    internal class StreamRequestContext<TReq, TRet>: IDisposable
        where TReq: Request
    {
        public TReq Request { get; set; }
        public string LocalPath { get; set; }
        public Stream File { get; set; }
        public ICloudFile CloudFile { get; set; }
        public Action<TRet> RequestFinishedCallback { get; set; }
        public Action<CloudServiceProgressEventArgs> RequestProgressCallback { get; set; }
        public object CustomData { get; set; }

        /// <summary>
        /// Only drops the response's Context reference so it can be released; it does not dispose
        /// File or the request.
        /// </summary>
        public void Dispose()
        {
            if (Request != null && Request.Response != null && Request.Response.Context != null)
            {
                Request.Response.Context = null;
            }
        }
    }

	internal class CallbackContext<T>
	{
		public object CustomData;
		public Action<T> Callback;
	}
}
