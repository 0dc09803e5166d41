/*
 * Starts a resumable Drive upload by sending the file's metadata as JSON and reading back the
 * upload session location. One constructor POSTs a new file to files; the other PUTs to files/{id}
 * to update an existing file with newRevision=False. Both use the upload/ prefix. Init fills in
 * the metadata and adds headers announcing the content type and, when known, the content length.
 * The response shares the same File object and reads the Location header.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.DriveBase;
using System.IO;
using BackItUp.OnlineService.Common;
using BackItUp.NLogger;

namespace BackItUp.Network.Requesting.GoogleDrive
{

    class InsertFileRequest : GoogleDriveRequest
    {
        const string uploadOperation = "upload/";

        const string ApiUri = "files?uploadType=resumable";

        const string UpdateApiUri = "files/{0}?uploadType=resumable&newRevision=False";

        File File;

        public InsertFileRequest(
            GoogleDriveStatus googleDriveStatus, 
            string title,
            string parentId,
            DateTime modificationTime,
            string contentType,
            long size = -1,
            RequestPriority priority = RequestPriority.Normal)
            : base(googleDriveStatus, priority, "post")
        {
            Init(title, parentId, modificationTime, contentType, size);
            Uri = FormatDriveServerUri(uploadOperation) + ApiUri;
        }

        public InsertFileRequest(
            GoogleDriveStatus googleDriveStatus, 
           string id,
            string title,
            string parentId,
            DateTime modificationTime,
            string contentType,
            long size = -1,
            RequestPriority priority = RequestPriority.Normal)
            : base(googleDriveStatus, priority, "put")
        {
            Init(title, parentId, modificationTime, contentType, size);
            // Example: id abc gives files/abc?uploadType=resumable&newRevision=False after the
            // upload base.
            Uri = FormatDriveServerUri(uploadOperation) +
                string.Format(UpdateApiUri, id);
        }

        private void Init(string title,
            string parentId,
            DateTime modificationTime,
            string contentType,
            long size = -1)
        {
            File = new File();
            File.Title = title;

            // The modification time is written as text using DriveBaseConst.TimestampTemplate into
            // the raw date field.
            File.ModifiedDateRaw = modificationTime.ToString(DriveBaseConst.TimestampTemplate);

            File.MimeType = contentType;
            // A null or empty parentId leaves Parents unset.
            if (!string.IsNullOrEmpty(parentId))
            {
                File.Parents = new ParentReference[1];
                File.Parents[0] = new ParentReference { Id = parentId };
            }

            // requestHeaders must already exist when Init runs, since this adds to the list
            // instead of creating it.
            requestHeaders.Add(new KeyValuePair<string, string>(GoogleConst.requestHeaderContentType, contentType));

            // -1 means the size is unknown, so no X-Upload-Content-Length header is sent; a size
            // of 0 still sends the header with 0.
            if (size != -1)
            {
                requestHeaders.Add(new KeyValuePair<string, string>(GoogleConst.requestHeaderContentLength, size.ToString()));
            }
        }

        protected override JObject CreateRequestBody()
        {
            return JObject.FromObject(File, jsonSerializeIgnoreNull);
        }

        internal override void CreateResponse()
        {
            // The response holds the same File instance the request sent as metadata.
            Response = new InsertFileResponse { File = File };
        }
    }
}
