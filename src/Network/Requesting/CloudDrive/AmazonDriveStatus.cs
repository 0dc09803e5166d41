using BackItUp.OnlineService.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.CloudDrive
{
    /// <summary>
    /// Keeps the Amazon Drive token with its type in front, the form its requests send.
    /// </summary>
    class AmazonDriveStatus : DriveBaseStatus
    {
        public override void SetToken(string token, string tokenType, string refreshToken, long expires_in)
        {
            valToken = string.Format("{0} {1}", tokenType, token);
            RefershToken = refreshToken;
            Expires_in = expires_in;
        }
    }
}
