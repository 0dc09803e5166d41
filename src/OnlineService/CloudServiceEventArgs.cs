/*
 * Defines the event payloads for cloud operations: an outcome (success, cancellation, error), an
 * outcome that also carries a typed result, byte progress of a transfer, and proxy credentials.
 */
using System;

namespace BackItUp.OnlineService
{
    public class CloudServiceEventArgs : EventArgs
    {
        public bool IsSucceeded { get; private set; }

        public bool IsCancelled { get; private set; }

        public CloudServiceException Exception { get; private set; }

        public CloudServiceEventArgs(bool isSucceeded, bool isCancel, CloudServiceException ex)
        {
            this.IsSucceeded = isSucceeded;
            this.IsCancelled = isCancel;
            this.Exception = ex;
        }
    }

    /// <summary>
    /// Used when a finished operation returns a value, such as a downloaded stream or the file
    /// record returned by an upload.
    /// </summary>
    public class CloudServiceWithDataEventArgs<T>: CloudServiceEventArgs
    {
        public T Data { get; private set; }

        public CloudServiceWithDataEventArgs(T data, bool isSucceeded, bool isCancel, CloudServiceException ex): base(isSucceeded, isCancel, ex)
        {
            this.Data = data;
        }
    }

    public class CloudServiceProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The values are stored as given; nothing checks that Progress stays within Total or that
        /// any value is non-negative.
        /// </summary>
        public CloudServiceProgressEventArgs(long progress, long total, int latestSize, Exception ex = null)
        {
            Progress = progress;
            Total = total;
            LatestSize = latestSize;
            Exception = ex;
        }

        public long Progress { get; private set; }
        public long Total { get; private set; }

        public int LatestSize { get; private set; }

        public Exception Exception { get; private set; }
    }

    public class ProxyAuthorizationRequiredEventArgs : EventArgs
    {
        public string ProxyUri { get; set; }
        public string ProxyName { get; set; }
        public string ProxyUserName { get; set; }
        /// <summary>
        /// Kept as a SecureString so the password is not held in an ordinary managed string.
        /// </summary>
        public System.Security.SecureString ProxyPassword { get; set; }
    }
}
