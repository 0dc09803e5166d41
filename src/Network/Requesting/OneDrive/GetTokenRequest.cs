/*
 * POSTs a form-encoded OAuth 2.0 token request and decodes the reply into a token object. It
 * always runs at Realtime priority.
 */
using System;
using System.Text;
using System.IO;
using BackItUp.OnlineService.Common;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting.EllemexStorage;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.OneDrive
{
    class GetTokenRequest : OneDriveRequest
    {
        const string ApiUri = "oauth2/v2.0/token";

        public GetTokenRequest(OneDriveStatus oneDriveStatus, OneDriveGetTokenEntry entry)
            : base(oneDriveStatus, RequestPriority.Realtime,"post", "application/x-www-form-urlencoded")
        {
            // Uses GetApiServerUri as the base, not FormatDriveServerUri like the drive requests.
            Uri = GetApiServerUri() + ApiUri;
            // The entry's ToString output is sent as the UTF-8 body, so it must already be in
            // form-encoded key=value shape.
            RequestStreams = new StreamCollection(new MemoryStream(Encoding.UTF8.GetBytes(entry.ToString())));
        }

        internal override void CreateResponse()
        {
            Response = new GetTokenResponse();
        }
    }
}
