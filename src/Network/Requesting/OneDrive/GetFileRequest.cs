/*
 * Builds a GET for one drive item by id and decodes it with GeneralFileResponse, flagged as a
 * file.
 */
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// Fetches a single item by id.
    /// </summary>
    class GetFileRequest : OneDriveRequest
    {
        const string ApiUri = "me/drive/items/{0}";
        /// <summary>
        /// Defaults to Normal priority, unlike the root, about and user-info requests, which
        /// default to Realtime.
        /// </summary>
        public GetFileRequest(OneDriveStatus oneDriveStatus, string itemId, RequestPriority priority = RequestPriority.Normal)
            : base(oneDriveStatus, priority)
        {
            Uri = FormatDriveServerUri() + string.Format(ApiUri, itemId);
        }

        internal override void CreateResponse()
        {
            Response = new GeneralFileResponse(true);
        }
    }
}
