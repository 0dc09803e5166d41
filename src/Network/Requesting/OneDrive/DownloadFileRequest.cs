using System.IO;

namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// GETs the content at an item's download address. That address is pre-authenticated, so no
    /// Authorization header is sent.
    /// </summary>
    class DownloadFileRequest : OneDriveRequest
    {
        public DownloadFileRequest(OneDriveStatus oneDriveStatus, string fileUri, RequestPriority priority = RequestPriority.Normal)
            : base(oneDriveStatus, priority)
        {
            Uri = fileUri;
            RemoveAuthorizationHeader();
        }

        internal override void CreateResponse()
        {
            Response = new DownloadFileResponse();
        }
    }

    class DownloadFileResponse : OneDriveResponse
    {
        /// <summary>
        /// The part received last, while OnProgressing is raised.
        /// </summary>
        public Stream PartDataStream { get { return ResponseStream; } }

        protected override void ReportProgressing(long sended, long total, int latestSize)
        {
            base.ReportProgressing(sended, total, latestSize);
            CleanResponseStream();
        }
    }
}
