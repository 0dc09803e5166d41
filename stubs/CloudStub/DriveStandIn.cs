// Part of the stand-in server (see StubServer.cs): what the three cloud drive stand-ins share.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    /// <summary>
    /// An OAuth 2.0 token endpoint over the authorization codes from the command line, bearer
    /// tokens, and one Drive per account.
    /// </summary>
    public abstract class DriveStandIn
    {
        private readonly StubServer server;
        private readonly Dictionary<string, Account> accessTokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> refreshTokens = new Dictionary<string, Account>();
        private readonly Dictionary<Account, Drive> drives = new Dictionary<Account, Drive>();

        protected DriveStandIn(StubServer server)
        {
            this.server = server;
        }

        protected abstract string NewRootId();

        public Drive DriveOf(Account account)
        {
            Drive drive;
            if (!drives.TryGetValue(account, out drive))
            {
                drive = drives[account] = new Drive(NewRootId());
            }
            return drive;
        }

        /// <summary>
        /// Answers the authorization-code and refresh-token grants of a form-encoded body. A
        /// refresh hands out a new access token and no new refresh token.
        /// </summary>
        protected void Token(Exchange exchange)
        {
            var form = exchange.Form;
            Account account = null;
            if (string.IsNullOrEmpty(form["client_id"]) || string.IsNullOrEmpty(form["client_secret"]))
            {
                exchange.Reply(401, new JObject { ["error"] = "invalid_client", ["error_description"] = "Client credentials are missing" });
                return;
            }
            bool isCode = form["grant_type"] == "authorization_code";
            if (isCode ? !server.Codes.TryGetValue(form["code"] ?? string.Empty, out account)
                : form["grant_type"] != "refresh_token" || !refreshTokens.TryGetValue(form["refresh_token"] ?? string.Empty, out account))
            {
                exchange.Reply(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The grant is invalid or expired" });
                return;
            }
            var reply = new JObject { ["access_token"] = Guid.NewGuid().ToString("N"), ["token_type"] = "Bearer", ["expires_in"] = 3600 };
            accessTokens[(string)reply["access_token"]] = account;
            if (isCode)
            {
                reply["refresh_token"] = Guid.NewGuid().ToString("N");
                refreshTokens[(string)reply["refresh_token"]] = account;
            }
            exchange.Reply(200, reply);
        }

        /// <summary>
        /// The account of the request's bearer token, or null.
        /// </summary>
        protected Account Bearer(Exchange exchange)
        {
            Account account;
            var authorization = exchange.Header("Authorization") ?? string.Empty;
            return authorization.StartsWith("Bearer ") && accessTokens.TryGetValue(authorization.Substring("Bearer ".Length), out account) ? account : null;
        }

        protected static string Date(DateTimeOffset date)
        {
            return date.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }
    }
}
