/*
 * Uploads a whole file in one PUT to the content of a named child under a parent item, with the
 * given stream as the body. The reply is read by GeneralFileResponse.
 */
using BackItUp.Network.Common;
using BackItUp.OnlineService;
using BackItUp.OnlineService.Common;
using System;
using System.IO;

namespace BackItUp.Network.Requesting.OneDrive
{
	// https://docs.microsoft.com/en-us/onedrive/developer/rest-api/concepts/upload#upload-bytes-to-the-upload-session
	// https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/item_put_content
	internal class UploadSmallFileRequest : OneDriveRequest
	{
		private const string ApiUri = @"me/drive/items/{0}/children('{1}')/content";
		public UploadSmallFileRequest(OneDriveStatus oneDriveStatus, Stream stream, string title, string parentId, RequestPriority prio = RequestPriority.Normal)
			: base(oneDriveStatus, prio, "put", null)
		{
			RequestStreams = new OnlineService.Common.StreamCollection(stream);

			var path = FormatDriveServerUri(null);
			// The title is escaped with EscapeDataString, while parentId is inserted as it is. For
			// example, parent abc with title a b.txt gives
			// me/drive/items/abc/children('a%20b.txt')/content.
			Uri = path + string.Format(ApiUri, parentId, System.Uri.EscapeDataString(title));
		}

		internal override void CreateResponse()
		{
            Response = new GeneralFileResponse(true);
		}
	}
}
