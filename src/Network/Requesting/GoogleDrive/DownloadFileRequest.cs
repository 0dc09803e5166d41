/*
 * Issues a GET on a file URI supplied by the caller, used as is instead of being built from the
 * Drive base, and hands that URI to a DownloadFileResponse.
 */
using System;
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class DownloadFileRequest : GoogleDriveRequest
    {
        private const string ApiUri = "files/";

        const string key = "alt";

        const string value = "media";
        /// <summary>
        /// the file uri to Download
        /// </summary>
        public string ItemUrl { get; private set; }

        public DownloadFileRequest(GoogleDriveStatus googleDriveStatus, 
            string fileUri,
            RequestPriority priority = RequestPriority.Normal)
            : base(googleDriveStatus, priority)
        {
            // Uri is taken verbatim from fileUri.
            Uri = fileUri;           
        }

        internal override void CreateResponse()
        {
            this.Response = new DownloadFileResponse(Uri);
        }
    }
}
