/*
 * Builds a PUT that sends a stream's bytes to an upload address. When start is positive it resumes
 * from that offset, adding a Content-Range header and shortening the declared length.
 */
using BackItUp.Network.Common;
using BackItUp.OnlineService.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class UploadFileRequest : GoogleDriveRequest
    {
        public UploadFileRequest(GoogleDriveStatus googleDriveStatus, 
            string uploadUri, string contentType, int start, Stream stream, RequestPriority priority = RequestPriority.Normal)
                : base(googleDriveStatus, priority, "put", contentType)
        {
            // uploadUri is used as the complete request address, such as a resumable session URI.
            Uri = uploadUri;

            RequestStreams = new StreamCollection(stream);

            // With start above zero, the range runs from start to length − 1 out of the full
            // length, and StreamLength becomes the remaining count. For example, start 100 on a
            // 1000-byte stream gives range 100-999 of 1000 and StreamLength 900; with start 0, no
            // header is added.
            if (start > 0)
            {
                var byteRange = new RangeHelper(start, RequestStreams.Length - 1);
                var contentRange = new ContentRangeHelper(byteRange, RequestStreams.Length);
                requestHeaders.Add(new KeyValuePair<string, string>(GoogleConst.requestHeaderContentRange, contentRange.ToString()));

                StreamLength = (RequestStreams.Length - start);
            }
        }
        
        internal override void CreateResponse()
        {
            Response = new GeneralFileResponse(true);
        }
    }
}
