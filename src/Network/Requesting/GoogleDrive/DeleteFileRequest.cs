/*
 * Sends a DELETE for one Drive file, with its id appended to the files/ path; the reply is decoded
 * by the inherited GoogleDriveResponse.
 */
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class DeleteFileRequest : GoogleDriveRequest
    {
        const string ApiUri = "files/";

        public DeleteFileRequest(
            GoogleDriveStatus googleDriveStatus,
            string fileId,
            RequestPriority prio = RequestPriority.Normal)
            : base(googleDriveStatus, prio, "delete")
        {
            Uri = FormatDriveServerUri(null) + ApiUri + fileId;
        }
    }
}
