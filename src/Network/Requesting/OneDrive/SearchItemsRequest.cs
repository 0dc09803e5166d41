using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
	/// <summary>
	/// https://docs.microsoft.com/en-us/graph/api/driveitem-search?view=graph-rest-1.0
	///      GET /drives/{drive-id}/root/search(q=’{search-text}’)
	///      GET /drives/{drive-id}/items/{item-id}/search(q=’{search-text}’)
	///      GET /drives/{drive-id}/items/{item-id}/search
	/// </summary>
	internal class SearchItemsRequest : OneDriveRequest
	{
		private const string ApiUri = @"me/drive/root/search(q='{0}')";
		private const string maxResultsParameter = "top";

		public int? MaxResults { get; set; }
		public string Q { get; set; }

		public SearchItemsRequest(OneDriveStatus oneDriveStatus, string searchcrit,int maxResult=-1,RequestPriority priority = RequestPriority.Normal) : base(oneDriveStatus, priority, "get", null)
		{
			Q = searchcrit.Trim();

			// -1 means no top parameter. Any other value, including 0, is sent.
			if (maxResult != -1)
			{
				MaxResults = maxResult;
			}

			var path = FormatDriveServerUri(null);
			// For example, text report with maxResult 50 gives
			// .../me/drive/root/search(q='report') with top=50 appended. Quotes in the text are
			// doubled and the text is escaped, as for a child's name in an address.
			Uri = path + string.Format(ApiUri, System.Uri.EscapeDataString(OneDriveAdapter.EscapeFilterValue(Q)));
			AppendQuery();
		}

		public SearchItemsRequest(OneDriveStatus oneDriveStatus, string nextPageUri, string token, RequestPriority priority = RequestPriority.Normal) : base(oneDriveStatus, priority, "get", null)
		{
			Uri = nextPageUri;
		}

		private void AppendQuery()
		{
			if (MaxResults != null)
			{
				Uri = AppendQueryParameter(Uri, maxResultsParameter, MaxResults.Value.ToString());
			}
		}

        internal override void CreateResponse()
        {
			Response = new ListChildrenResponse();
        }
    }

    
}
