/*
 * Creates a Drive folder by POSTing file metadata that carries the folder MIME type and,
 * optionally, a single parent. The body is serialized with the ignore-null settings, and the reply
 * is read as a GeneralFileResponse marked as not a file.
 */
using BackItUp.Network.Common;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class CreateFolderRequest : GoogleDriveRequest
    {
        private const string ApiUri = "files";

        File Folder;

        public CreateFolderRequest(GoogleDriveStatus googleDriveStatus, string title, string parentId,
            RequestPriority prio = RequestPriority.Normal)
            : base(googleDriveStatus, prio, "post")
        {
            Folder = new File
            {
                Title = title,
                MimeType = GoogleConst.googleFolderMime
            };

            // A null or empty parentId leaves Parents unset, so no parent is sent.
            if (!string.IsNullOrEmpty(parentId))
            {
                Folder.Parents = new ParentReference[1];
                Folder.Parents[0] = new ParentReference { Id = parentId };
            }
            Uri = FormatDriveServerUri(null) + ApiUri;
        }

        protected override JObject CreateRequestBody()
        {
            return JObject.FromObject(Folder, jsonSerializeIgnoreNull);
        }

        internal override void CreateResponse()
        {
            Response = new GeneralFileResponse(false);
        }
    }
}
