/*
 * Builds a GET request that lists an item's children, starting either from the item id or from a
 * ready-made page link, and answers it with a ListChildrenResponse.
 */
using System;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class ListChildrenRequest : GoogleDriveRequest
    {
        private const string ApiUri = "files/{0}/children";
        private const string maxResultsParameter = "maxResults";
        private const string pageTokenParameter = "pageToken";

        public ListChildrenRequest(GoogleDriveStatus googleDriveStatus, string itemId,
            int maxResult = -1, RequestPriority priority = RequestPriority.Realtime)
                    : base(googleDriveStatus, priority, "get")
        {
            // For example, item id "abc" gives the drive server base followed by
            // "files/abc/children".
            Uri = FormatDriveServerUri() + string.Format(ApiUri, itemId);
            // The default -1 means no limit was asked for, so no maxResults parameter is added.
            if (maxResult != -1)
            {
                Uri = AppendQueryParameter(Uri, maxResultsParameter, maxResult.ToString());
            }
        }

        public ListChildrenRequest(GoogleDriveStatus googleDriveStatus, string linkUri, string pageToken,
            int maxResult = -1, RequestPriority priority = RequestPriority.Realtime)
                    : base(googleDriveStatus, priority, "get")
        {
            // The link is used exactly as given, and pageToken and maxResult are not applied, so
            // the link must already carry any paging parameters.
            this.Uri = linkUri;
        }

        internal override void CreateResponse()
        {
            Response = new ListChildrenResponse();
        }
    }
}
