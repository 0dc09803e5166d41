/*
 * Refreshes a token by POSTing the entry's text as a form-urlencoded body to the token endpoint at
 * realtime priority, and reads the reply with GetTokenResponse.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.DriveBase;
using System;
using System.IO;
using System.Text;

namespace BackItUp.Network.Requesting.OneDrive
{
    internal class RefreshTokenRequest : OneDriveRequest
    {
        private const string ApiUri = @"oauth2/v2.0/token";

        public RefreshTokenRequest(OneDriveStatus oneDriveStatus, RefreshTokenEntry entry) : base(oneDriveStatus, RequestPriority.Realtime, "post", "application/x-www-form-urlencoded")
        {
            Uri = GetApiServerUri() + ApiUri;
            // The body is entry.ToString() encoded as UTF-8 and wrapped in a memory stream.
            this.RequestStreams = new OnlineService.Common.StreamCollection(new MemoryStream(Encoding.UTF8.GetBytes(entry.ToString())));
        }

        internal override void CreateResponse()
        {
            Response = new GetTokenResponse();
        }
    }

    
}
