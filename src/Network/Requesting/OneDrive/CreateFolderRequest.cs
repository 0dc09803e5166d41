/*
 * POSTs a new folder into a parent item's children collection. The created item is decoded through
 * GeneralFileResponse, marked as not a file.
 */
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.OnlineService;
using Newtonsoft.Json.Linq;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class CreateFolderRequest : OneDriveRequest
    {
        const string ApiUri = "me/drive/items/{0}/children";

        FolderToCreate Folder;
        public CreateFolderRequest(OneDriveStatus oneDriveStatus, string title, string parentId, RequestPriority prio = RequestPriority.Normal)
            : base(oneDriveStatus, prio, "post")
        {
            // The body holds the folder name and an empty Folder object; the Folder object is what
            // marks the new child as a folder.
            Folder = new FolderToCreate()
            {
                Name = title,
                Folder = new Folder()
            };
            Uri = FormatDriveServerUri() + string.Format(ApiUri, parentId);
        }

        protected override JObject CreateRequestBody()
        {
            // Serialized with DriveBaseRequest.jsonSerializeIgnoreNull each time the body is
            // requested.
            return JObject.FromObject(Folder, DriveBaseRequest.jsonSerializeIgnoreNull);
        }

        internal override void CreateResponse()
        {
            Response = new GeneralFileResponse(false);
        }
    }
}
