/*
 * Builds a PUT to a resumable upload session address that carries a Content-Range header and no
 * body. The header is made from the total size and no byte range, and the reply is decoded by
 * ResumeUploadResponse.
 */
using BackItUp.Network.Common;
using System;
using System.Collections.Generic;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class ResumeUploadRequest : GoogleDriveRequest
    {
        public ResumeUploadRequest(GoogleDriveStatus googleDriveStatus, 
            string location, long size,  RequestPriority priority = RequestPriority.Normal)
                : base(googleDriveStatus, priority, "put")
        {
            // location is the complete session URI and replaces any computed server address.
            Uri = location;
            requestHeaders.Add(new KeyValuePair<string, string>(GoogleConst.requestHeaderContentRange, FormatContentRange(size)));
        }

        private string FormatContentRange(long size)
        {
            // Passing null as the range leaves the byte range unspecified, so the header states
            // only the total size.
            return new ContentRangeHelper(null, size).ToString();
        }

        internal override void CreateResponse()
        {
            Response = new ResumeUploadResponse();
        }
    }
}
