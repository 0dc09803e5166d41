/*
 * Builds a form-encoded POST to the OAuth2 token path on the API server to obtain a new token, and
 * answers it with a GetTokenResponse.
 */
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.OnlineService.Common;
using System.IO;
using System.Text;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class RefreshTokenRequest : GoogleDriveRequest
    {
        private const string ApiUri = "oauth2/v3/token";

        public RefreshTokenRequest(GoogleDriveStatus googleDriveStatus, RefreshTokenEntry entry)
            : base(googleDriveStatus, RequestPriority.Realtime, "post", "application/x-www-form-urlencoded")
        {
            Uri = GetApiServerUri() + ApiUri;
            // The entry's ToString output becomes the body as UTF-8 bytes, so it must already be a
            // form-urlencoded string matching the declared content type.
            RequestStreams = new StreamCollection(new MemoryStream(Encoding.UTF8.GetBytes(entry.ToString())));
        }

        internal override void CreateResponse()
        {
            Response = new GetTokenResponse();
        }
    }
}
