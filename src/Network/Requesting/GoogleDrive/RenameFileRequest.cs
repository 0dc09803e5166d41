/*
 * Renames a drive item by sending a PUT to files/{id} whose JSON body is built from a File holding
 * the new title.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class RenameFileRequest : GoogleDriveRequest
    {
        private const string ApiUri = "files/";

        private File file;

        public RenameFileRequest(GoogleDriveStatus googleDriveStatus, string itemId, string newName, RequestPriority priority = RequestPriority.Normal)
                    : base(googleDriveStatus, priority, "put")
        {
            // Only Title is set on this File, and CreateRequestBody later serializes it with
            // jsonSerializeIgnoreNull.
            this.file = new File
            {
                Title = newName
            };

            // itemId is appended with no escaping, so it must already be valid in a URI path.
            this.Uri = FormatDriveServerUri() + ApiUri + itemId;
        }

        protected override JObject CreateRequestBody()
        {
            return JObject.FromObject(file, jsonSerializeIgnoreNull);
        }

        internal override void CreateResponse()
        {
            Response = new GeneralFileResponse(true);
        }
    }
}
