/*
 * Fetches the signed-in user's default drive from me/drive, at Realtime priority unless the caller
 * passes another.
 */
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class AboutRequest :OneDriveRequest
    {
        const string ApiUri = "me/drive";
        public AboutRequest(OneDriveStatus oneDriveStatus, RequestPriority priority = RequestPriority.Realtime)
            : base(oneDriveStatus, priority)
        {
            // The relative path is joined to the server base by plain concatenation, with no
            // separator added.
            Uri = FormatDriveServerUri() + ApiUri;
        }

        internal override void CreateResponse()
        {
            Response = new AboutResponse();
        }
    }
}
