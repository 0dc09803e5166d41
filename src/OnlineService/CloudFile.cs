/*
 * Represents one remote file or folder as a set of metadata and hands every transfer to an
 * IStorageAdapter, passing it private callbacks. When a download finishes, its callback stores the
 * returned stream in File and then raises FileDownloaded. When an upload finishes, the returned
 * file's fields are copied onto this instance before FileUploaded is raised, so handlers already
 * see the server's metadata. The request priority of each transfer is derived from CloudUsage, and
 * Close or Dispose release the held stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BackItUp.Network.Requesting;

namespace BackItUp.OnlineService
{
    internal class CloudFile: ICloudFile, IDisposable
    {
        protected EllemexStorageService storageService;
        protected IStorageAdapter storageAdapter;
        public CloudUsage CloudUsage { get; set; }

        /// <summary>
        /// CloudUsage is not assigned here; the priority helpers read it on every transfer, so set
        /// it before calling DownloadFileAsync or UploadFileAsync.
        /// </summary>
        public CloudFile(IStorageAdapter adapter)
        {
            this.storageAdapter = adapter;
        }

        /// <summary>
        /// Builds a file that is only to be downloaded. A null or empty URL throws
        /// ArgumentNullException. CloudUsage is fixed to Restore, so DownloadFileAsync runs at
        /// Normal priority.
        /// </summary>
        internal CloudFile(string downloadUrl, IStorageAdapter storageAdapter): this()
        {
            if (string.IsNullOrEmpty(downloadUrl))
            {
                throw new ArgumentNullException("downloadUrl");
            }
            this.storageAdapter = storageAdapter;
            this.DownloadUrl = downloadUrl;
            CloudUsage = CloudUsage.Restore;
        }

        protected CloudFile()
        {
        }

        /// <summary>
        /// Disposes and clears the stream left by the last download or copied after an upload; a
        /// second call does nothing because File is then null.
        /// </summary>
        public void Close()
        {
            if (File != null)
            {
                this.File.Dispose();
                this.File = null;
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        public string CloudId
        {
            get;
            set;
        }

        public string ParentId
        {
            get;
            set;
        }

        public string LinkId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public long Size
        {
            get;
            set;
        }

        public DateTime ModificationTime
        {
            get;
            set;
        }

        public DateTime CreationTime
        {
            get;
            set;
        }

        public bool IsDir
        {
            get;
            set;
        }

        public string MimeType
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string FileUrl
        {
            get;
            set;
        }

        public string UploadUrl
        {
            get;
            set;
        }

        public string DownloadUrl
        {
            get;
            set;
        }

        public string ThumbnailUrl
        {
            get;
            set;
        }

        public string PreviewUrl
        {
            get;
            set;
        }

        public string StreamUrl
        {
            get;
            set;
        }
        /// <summary>
        /// Filled by the download callback with the stream the adapter returns; Close disposes
        /// whatever stream is held here.
        /// </summary>
        public Stream File { get; set; }
        public IEnumerable<string> Headers { get; set; }

        #region File Downloading/Uploading
        /// <summary>
        /// Starts a download of DownloadUrl to savePath and returns the adapter's context object,
        /// which CancelDownloadFile must get back to stop this transfer. The priority comes from
        /// the normal mapping: Backup gives Low, Restore and Browser give Normal.
        /// </summary>
        public object DownloadFileAsync(string savePath)
        {
            return storageAdapter.DownloadFileAsync(this.DownloadUrl, CloudId, savePath, Headers, OnDownloadFileRequestReady, OnDownloadFileProgressing, GetNormalPriorityFromCloudUsage());
        }

        public void CancelDownloadFile(object context)
        {
            storageAdapter.CancelDownloadFile(context);
        }

        /// <summary>
        /// Returns the adapter's context for CancelUploadFile; on completion OnUploadFileReady
        /// refreshes this object's metadata from the server's result.
        /// </summary>
        public object UploadFileAsync(IUploadParameter uploadParameter)
        {
            return storageAdapter.UploadFileAsync(uploadParameter, OnUploadFileReady, OnUploadFileProgressing, GetNormalPriorityFromCloudUsage());
        }

        public void CancelUploadFile(object context)
        {
            storageAdapter.CancelUploadFile(context);
        }

        public event EventHandler<CloudServiceEventArgs> FileDownloaded;
        public event EventHandler<CloudServiceProgressEventArgs> FileDownloadingProgress;
        public event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> FileUploaded;
        public event EventHandler<CloudServiceProgressEventArgs> FileUploadingProgress;

        /// <summary>
        /// The stream is stored before FileDownloaded is raised, so handlers can already read File.
        /// </summary>
        private void OnDownloadFileRequestReady(CloudServiceWithDataEventArgs<Stream> eArgs)
        {
            this.File = eArgs.Data;

            if (FileDownloaded != null)
            {
                this.FileDownloaded(this, eArgs);
            }
        }

        private void OnDownloadFileProgressing(CloudServiceProgressEventArgs eArgs)
        {
            if (FileDownloadingProgress != null)
            {
                FileDownloadingProgress(this, eArgs);
            }
        }

        private void OnUploadFileProgressing(CloudServiceProgressEventArgs args)
        {
            if (FileUploadingProgress != null)
            {
                FileUploadingProgress(this, args);
            }
        }

        /// <summary>
        /// Null args or null Data skip the copy but FileUploaded is still raised, so handlers have
        /// to check IsSucceeded and Data themselves.
        /// </summary>
        private void OnUploadFileReady(CloudServiceWithDataEventArgs<ICloudFile> eDataArgs)
        {
            if (eDataArgs != null && eDataArgs.Data != null)
            {
                this.CopyFrom(eDataArgs.Data);
            }

            if (FileUploaded != null)
            {
                FileUploaded(this, eDataArgs);
            }
        }
        #endregion

        /// <summary>
        /// Mapping for ordinary transfers: Backup gives Low, Restore gives Normal and Browser gives
        /// Normal. An unknown value triggers Trace.Fail and the result stays Low.
        /// </summary>
        protected RequestPriority GetNormalPriorityFromCloudUsage()
        {
            var result = RequestPriority.Low;
            switch (CloudUsage)
            {
                case CloudUsage.Backup:
                    result = RequestPriority.Low;
                    break;

                case CloudUsage.Restore:
                    result = RequestPriority.Normal;
                    break;

                case CloudUsage.Browser:
                    result = RequestPriority.Normal;
                    break;

                default:
                    Trace.Fail("Unknown cloud usage");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same as the normal mapping, except that Browser is raised to High. An unknown value
        /// triggers Trace.Fail and the result stays Normal.
        /// </summary>
        protected RequestPriority GetHighPriorityFromCloudUsage()
        {
            var result = RequestPriority.Normal;
            switch (CloudUsage)
            {
                case CloudUsage.Backup:
                    result = RequestPriority.Low;
                    break;

                case CloudUsage.Restore:
                    result = RequestPriority.Normal;
                    break;

                case CloudUsage.Browser:
                    result = RequestPriority.High;
                    break;

                default:
                    Trace.Fail("Unknown cloud usage");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Raises Browser to Realtime, while Backup stays Low and Restore stays Normal. An unknown
        /// value triggers Trace.Fail and falls back to Normal.
        /// </summary>
        protected RequestPriority GetRealtimePriorityFromCloudUsage()
        {
            var result = RequestPriority.Normal;
            switch (CloudUsage)
            {
                case CloudUsage.Backup:
                    result = RequestPriority.Low;
                    break;

                case CloudUsage.Restore:
                    result = RequestPriority.Normal;
                    break;

                case CloudUsage.Browser:
                    result = RequestPriority.Realtime;
                    break;

                default:
                    Trace.Fail("Unknown cloud usage");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Copies every metadata field and the stream reference, but keeps this object's
        /// CloudUsage, Headers and adapter. The cast uses 'as', so a source that is not a CloudFile
        /// gives null and the first read throws NullReferenceException.
        /// </summary>
        private void CopyFrom(ICloudFile source)
        {
            CloudFile other = source as CloudFile;

            this.CloudId = other.CloudId;
            this.ParentId = other.ParentId;
            this.LinkId = other.LinkId;
            this.Name = other.Name;
            this.Size = other.Size;
            this.ModificationTime = other.ModificationTime;
            this.CreationTime = other.CreationTime;
            this.IsDir = other.IsDir;
            this.MimeType = other.MimeType;
            this.Title = other.Title;
            this.FileUrl = other.FileUrl;
            this.UploadUrl = other.UploadUrl;
            this.DownloadUrl = other.DownloadUrl;
            this.ThumbnailUrl = other.ThumbnailUrl;
            this.PreviewUrl = other.PreviewUrl;
            this.StreamUrl = other.StreamUrl;
            this.File = other.File;
        }
    }
}
