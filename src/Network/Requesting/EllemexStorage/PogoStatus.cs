namespace BackItUp.Network.Requesting.EllemexStorage
{
    /// <summary>
    /// The storage host that the subscription handed out, and the token to use there.
    /// </summary>
    internal class PogoStatus
    {
        public static PogoStatus Instance { get; } = new PogoStatus();

        public string TokenType { get; private set; }

        public string Token { get; private set; }

        public string ApiHost { get; private set; }

        public void UpdateHostInfo(string tokenType, string token, string apiHost)
        {
            TokenType = tokenType;
            Token = token;
            ApiHost = apiHost;
        }

        /// <summary>
        /// The address of path on the storage host; path starts with a slash.
        /// </summary>
        public string FormatHostApiUri(string path)
        {
            return (ApiHost ?? string.Empty).TrimEnd('/') + path;
        }
    }
}
