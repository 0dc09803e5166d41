/*
 * Fetches the drive's root item from me/drive/root, at Realtime priority by default, and decodes
 * it with GetRootResponse.
 */
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class GetRootRequest : OneDriveRequest
    {
        const string ApiUri = "me/drive/root";
        public GetRootRequest(OneDriveStatus oneDriveStatus, RequestPriority priority = RequestPriority.Realtime)
            : base(oneDriveStatus, priority)
        {
            Uri = FormatDriveServerUri() + ApiUri;
        }

        internal override void CreateResponse()
        {
            Response = new GetRootResponse();
        }
    }
}
