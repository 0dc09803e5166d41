/*
 * Stores Google credentials: the access token together with its type prefix, the refresh token and
 * the expiry. For example, "Bearer" and "abc" become "Bearer abc", which is the value
 * GoogleDriveRequest.GetToken returns.
 */
using BackItUp.OnlineService.Requesting.DriveBase;
using BackItUp.Network.Common;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class GoogleDriveStatus : DriveBaseStatus
    {
        public override void SetToken(string token, string tokenType, string refreshToken, long expires_in)
        {
            this.valToken = string.Format("{0} {1}", tokenType, token);
            RefershToken = refreshToken;
            Expires_in = expires_in;
        }
    }
}
