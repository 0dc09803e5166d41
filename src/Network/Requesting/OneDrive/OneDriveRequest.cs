/*
 * Base for the OneDrive requests. It hands the two base addresses to DriveBaseRequest and supplies
 * the access token from the drive status. By default it sends a GET and expects a plain
 * OneDriveResponse.
 */
using BackItUp.OnlineService.Requesting.DriveBase;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.OneDrive
{
    class OneDriveRequest : DriveBaseRequest
    {	
        const string OneDriveServerUri = "https://graph.microsoft.com/v1.0/";
		const string OneDriveApiServerUri = "https://login.microsoftonline.com/common/";

        public OneDriveRequest(OneDriveStatus oneDriveStatus, RequestPriority prio, string method = "get", string contentType = null)
            : base(oneDriveStatus, OneDriveServerUri, OneDriveApiServerUri, prio, method, contentType)
        { }

        protected override string GetToken()
        {
            // Without a status object the token is an empty string rather than null.
            if (driveStatus == null)
            {
                return string.Empty;
            }

            // ValToken is the scheme-prefixed token that OneDriveStatus.SetToken builds.
            return driveStatus.ValToken;
        }

        internal override void CreateResponse()
        {
            // Subclasses override this to decode their own payloads.
            Response = new OneDriveResponse();
        }
    }
}
