/*
 * Describes one local item to upload and lets a caller cancel it or watch its progress and
 * completion. The uploader passes in the queue and the request in flight through PrepareForCancel.
 * CancelUploading sets IsCancelled and, once those have been supplied, also cancels the request in
 * the queue. The Report methods raise the events on the uploader's behalf.
 */
using System;
using System.IO;
using BackItUp.Network.Requesting;

namespace BackItUp.OnlineService
{
    public class UploadFile : IUploadFile
    {
        public string Name { get; set; }

        public string LocalPath { get; set; }

        private DateTime mtime;
        public DateTime ModificationTime
        {
            get
            {
                return mtime;
            }
            set
            {
                if (value.Ticks > DateTime.MaxValue.Ticks)
                {
                    mtime = DateTime.MaxValue;
                    return;
                }

                if (value.Ticks < DateTime.MinValue.Ticks)
                {
                    mtime = DateTime.MinValue;
                    return;
                }

                mtime = value;
            }
        }

        private DateTime ctime;
        public DateTime CreationTime
        {
            get
            {
                return ctime;
            }

            set
            {
                if (value.Ticks > DateTime.MaxValue.Ticks)
                {
                    ctime = DateTime.MaxValue;
                    return;
                }
                if (value.Ticks < DateTime.MinValue.Ticks)
                {
                    ctime = DateTime.MinValue;
                    return;
                }

                ctime = value;
            }
        }

        public bool IsDir { get; set; }

        public long Size { get; set; }

        public Stream OriginalStream { get; set; }

        private Request uploadingRequest;
        private RequestQueue requestQueue;

        /// <summary>
        /// Call this once the request exists. Until then CancelUploading only sets IsCancelled, and
        /// the uploader has to check that flag itself.
        /// </summary>
        internal void PrepareForCancel(RequestQueue requestQueue, Request uploadingRequest)
        {
            this.requestQueue = requestQueue;
            this.uploadingRequest = uploadingRequest;
        }

        public bool IsCancelled
        {
            get;
            set;
        }

        public ICloudFile CloudFile { get; set; }

        /// <summary>
        /// The flag is set first, so it is already true even when there is no request to cancel
        /// yet.
        /// </summary>
        public void CancelUploading()
        {
            this.IsCancelled = true;

            if (uploadingRequest != null && requestQueue != null)
            {
                this.requestQueue.CancelRequest(uploadingRequest);
            }
        }

        public event EventHandler<CloudServiceEventArgs> Uploaded;
        public event EventHandler<CloudServiceProgressEventArgs> UploadingProgress;

        /// <summary>
        /// Handlers run on the calling thread before this returns.
        /// </summary>
        public void ReportUploaded(CloudServiceEventArgs args)
        {
            if (Uploaded != null)
            {
                Uploaded(this, args);
            }
        }

        public void ReportUploadingProgress(CloudServiceProgressEventArgs args)
        {
            if (UploadingProgress != null)
            {
                UploadingProgress(this, args);
            }
        }
    }
}
