/*
 * Builds a GET on the Drive about resource, at Realtime priority unless told otherwise, and
 * decodes the reply into an AboutResponse.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class AboutRequest : GoogleDriveRequest
    {
        const string ApiUri = "about";

        public AboutRequest(GoogleDriveStatus googleDriveStatus, 
            RequestPriority priority = RequestPriority.Realtime)
            : base(googleDriveStatus, priority)
        {
            // null is passed as the operation part, unlike uploads, which pass upload/.
            Uri = FormatDriveServerUri(null) + ApiUri;
        }

        internal override void CreateResponse()
        {
            this.Response = new AboutResponse();
        }
    }
}
