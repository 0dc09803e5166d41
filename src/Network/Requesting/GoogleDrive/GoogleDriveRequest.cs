/*
 * Base for Google Drive requests. It passes the Drive and API base URIs, the priority, the HTTP
 * method (GET unless given) and the content type to DriveBaseRequest. It also supplies the token
 * from the drive status and, by default, decodes replies as GoogleDriveResponse.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class GoogleDriveRequest : DriveBaseRequest
    {
        /// <summary>
        /// The {0} slot takes an operation prefix: InsertFileRequest passes upload/ to
        /// FormatDriveServerUri, while the other requests pass null.
        /// </summary>
        private const string GoogleDriveServerUri = "https://www.googleapis.com/{0}drive/v2/";
        private const string GoogleApiServerUri = "https://www.googleapis.com/";

        public GoogleDriveRequest(GoogleDriveStatus googleDriveStatus, RequestPriority prio, string method = "get",
            string contentType = null) :
            base(googleDriveStatus, GoogleDriveServerUri, GoogleApiServerUri, prio, method, contentType)
        {
        }

        protected override string GetToken()
        {
            // With no status, the token is an empty string instead of an exception.
            if (driveStatus == null)
                return string.Empty;
            // GoogleDriveStatus.SetToken stores this as token type and token joined by a space.
            return driveStatus.ValToken;
        }

        internal override void CreateResponse()
        {
            Response = new GoogleDriveResponse();
        }
    }
}
