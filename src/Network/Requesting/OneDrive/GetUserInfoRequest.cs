/*
 * Fetches the signed-in user's profile from the me endpoint, at Realtime priority by default, and
 * decodes it with GetUserInfoResponse.
 */
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class GetUserInfoRequest : OneDriveRequest
    {
        const string ApiUri = "me";
        public GetUserInfoRequest(OneDriveStatus oneDriveStatus,RequestPriority priority = RequestPriority.Realtime)
            : base(oneDriveStatus, priority)
        {
            Uri = FormatDriveServerUri() + ApiUri;
        }

        internal override void CreateResponse()
        {
            Response = new GetUserInfoResponse();
        }
    }
}
