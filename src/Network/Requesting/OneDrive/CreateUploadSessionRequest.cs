/*
 * POSTs to createUploadSession for a named child of a parent folder. The file name goes both into
 * the address and, unescaped, into the JSON body. The reply is decoded into an UploadSession.
 */
using BackItUp.OnlineService;
using System;
using Newtonsoft.Json.Linq;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.OneDrive
{
    class CreateUploadSessionRequest : OneDriveRequest
    {
        const string ApiUri = "me/drive/items/{0}/children('{1}')/createUploadSession";
        FileToCreate File;
        public CreateUploadSessionRequest(OneDriveStatus oneDriveStatus, string titleWithoutEscaped, string parentId, RequestPriority prio = RequestPriority.Normal)
            : base(oneDriveStatus, prio, "post")
        {
            File = new FileToCreate();
            File.FileItem = new FileItem();
            // The body carries the name as given, with neither of the address escaping steps
            // applied.
            File.FileItem.Name = titleWithoutEscaped;
            string escapedTitle = OneDriveAdapter.EscapeFilterValue(titleWithoutEscaped);
            // The name is escaped twice for the address. OneDriveAdapter.EscapeFilterValue runs
            // first, then Uri.EscapeDataString turns characters such as spaces into percent
            // escapes so the name fits inside the quoted path segment.
            Uri = FormatDriveServerUri() + string.Format(ApiUri, parentId, System.Uri.EscapeDataString(escapedTitle));
        }
        protected override JObject CreateRequestBody()
        {
            return JObject.FromObject(File, DriveBaseRequest.jsonSerializeIgnoreNull);
        }

        internal override void CreateResponse()
        {
            Response = new CreateUploadSessionResponse();
        }
    }
}
