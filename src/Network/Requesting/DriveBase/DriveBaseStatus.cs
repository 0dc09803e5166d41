namespace BackItUp.OnlineService.Requesting.DriveBase
{
    /// <summary>
    /// The token of a cloud drive, kept in the form its requests send.
    /// </summary>
    internal abstract class DriveBaseStatus
    {
        protected string valToken;

        public string ValToken
        {
            get { return valToken; }
        }

        public string RefershToken { get; protected set; }

        public long Expires_in { get; protected set; }

        public abstract void SetToken(string token, string tokenType, string refreshToken, long expires_in);
    }
}
