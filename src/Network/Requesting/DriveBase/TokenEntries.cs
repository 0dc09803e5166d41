/*
 * Holds the OAuth 2.0 token exchange. TokenResponse maps the JSON reply by its snake_case field
 * names, and the two entry classes render form-encoded bodies for the authorization-code and
 * refresh-token grants.
 */
using System;
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.DriveBase
{
    /// <summary>
    /// The token reply of an OAuth 2.0 token endpoint.
    /// </summary>
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds, as OAuth 2.0 defines expires_in.
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// The form body of the authorization-code grant.
    /// </summary>
    public class GetTokenEntry
    {
        public string Code { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public override string ToString()
        {
            // Every value is percent-escaped and null becomes empty, so a missing Code still
            // yields "code=&"; a ClientId of "a b" is sent as "a%20b".
            return string.Format("grant_type=authorization_code&code={0}&client_id={1}&client_secret={2}",
                Uri.EscapeDataString(Code ?? string.Empty), Uri.EscapeDataString(ClientId ?? string.Empty),
                Uri.EscapeDataString(ClientSecret ?? string.Empty));
        }
    }

    /// <summary>
    /// The form body of the refresh-token grant.
    /// </summary>
    public class RefreshTokenEntry
    {
        public string RefreshToken { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public override string ToString()
        {
            // Follows the same escaping and null rules as GetTokenEntry, with grant_type fixed to
            // refresh_token.
            return string.Format("grant_type=refresh_token&refresh_token={0}&client_id={1}&client_secret={2}",
                Uri.EscapeDataString(RefreshToken ?? string.Empty), Uri.EscapeDataString(ClientId ?? string.Empty),
                Uri.EscapeDataString(ClientSecret ?? string.Empty));
        }
    }
}
