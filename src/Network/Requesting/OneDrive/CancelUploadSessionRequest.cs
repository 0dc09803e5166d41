/*
 * Sends a DELETE to an upload session's own address to cancel it.
 */
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class CancelUploadSessionRequest : OneDriveRequest
    {
        const string ApiUri = "{0}";

        public CancelUploadSessionRequest(OneDriveStatus oneDriveStatus, string uploadUri, RequestPriority prio)
            : base(oneDriveStatus, prio, "delete")
        {
            // The format string is only a placeholder, so Uri is exactly the given upload URI,
            // with no drive server base in front.
            Uri = string.Format(ApiUri, uploadUri);
        }

        internal override void CreateResponse()
        {
            Response = new CancelUploadSessionResponse();
        }
    }
}
