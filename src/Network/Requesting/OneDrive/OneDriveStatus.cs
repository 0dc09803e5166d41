/*
 * Stores OneDrive tokens in the form its requests send back through GetToken.
 */
using BackItUp.OnlineService.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.OneDrive
{
    class OneDriveStatus : DriveBaseStatus
    {
        public override void SetToken(string token, string tokenType, string refreshToken, long expires_in)
        {
            // The token type comes first: "Bearer" and "abc" give "Bearer abc".
            valToken = string.Format("{0} {1}", tokenType, token);
            RefershToken = refreshToken;
            Expires_in = expires_in;
        }
    }
}
