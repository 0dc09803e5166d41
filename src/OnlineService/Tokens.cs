/*
 * Builds the two token kinds used by the cloud layer, each a plain holder of the values passed in:
 * one for the storage service, with its API host and authorization, and one for the drive service,
 * with expiry and client credentials.
 */
namespace BackItUp.OnlineService
{
    /// <summary>
    /// Gives code outside the assembly a way to create tokens, since both token classes are
    /// internal.
    /// </summary>
    public sealed class TokenCreator
    {
        public IToken CreateEllemexStorageToken(string refreshCode, string ellemexToken, string tokenType, string apiHost, StorageAuthoization storageAuth = null)
        {
            return new EllemexStorageToken(refreshCode, ellemexToken, tokenType, apiHost, storageAuth);
        }

        /// <summary>
        /// The order of the parameters differs from DriveToken's constructor: expires comes before
        /// refreshToken here and after it there, and the call passes each to its matching slot.
        /// </summary>
        public IToken CreateDriveToken(string token, string tokenType, long expires, string refreshToken, string clientId, string clientSecret)
        {
            return new DriveToken(token, tokenType, refreshToken, expires, clientId, clientSecret);
        }
    }

    internal class EllemexStorageToken: IToken
    {
        /// <summary>
        /// refreshCode becomes RefreshToken and ellemexToken becomes Token; storageAuth may be
        /// null.
        /// </summary>
        public EllemexStorageToken(string refreshCode, string ellemexToken, string tokenType, string apiHost, StorageAuthoization storageAuth)
        {
            this.RefreshToken = refreshCode;
            this.Token = ellemexToken;
            this.TokenType = tokenType;
            this.ApiHost = apiHost;
            this.StorageAuth = storageAuth;
        }

        public string RefreshToken
        {
            get;
            set;
        }

        public string Token
        {
            get;
            set;
        }

        public string TokenType
        {
            get;
            set;
        }
        public string ApiHost { get; set; }
        public StorageAuthoization StorageAuth { get; set; }
    }

    internal class DriveToken: IToken
    {
        public DriveToken(string token, string tokenType, string refreshToken, long expires, string clientId, string clientSecret)
        {
            this.Token = token;
            this.TokenType = tokenType;
            this.RefreshToken = refreshToken;
            this.ExpiresInSeconds = expires;
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
        }

        public string Token
        {
            get;
            set;
        }

        /// <summary>
        /// Stored exactly as given; nothing here turns it into an absolute expiry time.
        /// </summary>
        public long ExpiresInSeconds
        {
            get;
            set;
        }

        public string RefreshToken
        {
            get;
            set;
        }

        public string TokenType
        {
            get;
            set;
        }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}
