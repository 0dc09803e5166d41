/*
 * Posts a form-encoded OAuth token request at Realtime priority. The body is entry.ToString()
 * encoded as UTF-8 in a single memory stream, and the reply becomes a GetTokenResponse.
 */
using System.IO;
using System.Text;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.OnlineService.Common;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class GetTokenRequest : GoogleDriveRequest
    {
        const string ApiUri = "oauth2/v3/token";

        public GetTokenRequest(GoogleDriveStatus googleDriveStatus, GetTokenEntry entry)
            : base(googleDriveStatus, RequestPriority.Realtime, "post", "application/x-www-form-urlencoded")
        {
            // Uses the API host, not the Drive path, because the token endpoint is outside
            // drive/v2.
            Uri = GetApiServerUri() + ApiUri;
            RequestStreams = new StreamCollection(new MemoryStream(Encoding.UTF8.GetBytes(entry.ToString())));
        }

        internal override void CreateResponse()
        {
            Response = new GetTokenResponse();
        }
    }
}
