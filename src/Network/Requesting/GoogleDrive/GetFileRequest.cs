/*
 * Fetches metadata for one Drive file by id with a GET on files/{id}, decoding the reply as a
 * GeneralFileResponse with IsFile set to true.
 */
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class GetFileRequest : GoogleDriveRequest
    {
        private const string ApiUri = "files/";
        private const string ApiUri2_1 = "files/";
        private const string ApiUri2_2 = "/children/";

        public GetFileRequest(GoogleDriveStatus googleDriveStatus, string fileId,
            RequestPriority priority = RequestPriority.Normal) :
            base(googleDriveStatus, priority)
        {
            // Example: id abc gives the Drive base followed by files/abc.
            Uri = FormatDriveServerUri(null) + ApiUri + fileId;
        }

        internal override void CreateResponse()
        {
            Response = new GeneralFileResponse(true);
        }
    }
}
