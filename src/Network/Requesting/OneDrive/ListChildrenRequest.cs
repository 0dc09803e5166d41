/*
 * Lists a drive item's children in one of two ways. It can use the item's children path with an
 * optional page size, or a complete address such as the next-page link of an earlier listing.
 * Every form decodes into ListChildrenResponse.
 */
using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    class ListChildrenRequest : OneDriveRequest
    {
        const string ApiUri = "me/drive/items/{0}/children";
        const string maxResultsParameter = "top";
        const string pageTokenParameter = "skiptoken";




        public ListChildrenRequest(OneDriveStatus oneDriveStatus, string itemId, int maxResult = -1, RequestPriority priority = RequestPriority.Realtime)
            : base(oneDriveStatus, priority)
        {
            Uri = FormatDriveServerUri() + string.Format(ApiUri, itemId);
            // -1 means no limit was given, and the top parameter is then left off. For maxResult
            // 50 the URI gains top=50 through AppendQueryParameter.
            if (maxResult != -1)
            {
                Uri = AppendQueryParameter(Uri, maxResultsParameter, maxResult.ToString());
            }
        }

        public ListChildrenRequest(OneDriveStatus oneDriveStatus, string linkUri, string pageToken, int maxResult = -1, RequestPriority priority = RequestPriority.Realtime)
            : base(oneDriveStatus, priority)
        {
            // Uses linkUri as the whole address.
            Uri = linkUri;
        }

        public ListChildrenRequest(OneDriveStatus oneDriveStatus, string nextPageUrl, RequestPriority priority = RequestPriority.Realtime)
            : base(oneDriveStatus, priority)
        {
            // The next-page URL is used unchanged as the whole address.
            Uri = nextPageUrl;
        }
        internal override void CreateResponse()
        {
            Response = new ListChildrenResponse();
        }
    }
}
