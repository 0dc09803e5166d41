// Part of the stand-in server (see StubServer.cs): the library's own account service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    /// <summary>
    /// Sign-in, user, subscriptions, the storage token with its host, revoke, maintenance check and
    /// accepting the terms. Tokens are handed out at sign-in and live until revoked.
    /// </summary>
    public class AccountService
    {
        public const string PortalHost = "services.storage-portal.example";
        public const string AccountHost = "services.storage-account.example";
        public const string StorageHost = "storage.storage-portal.example";
        public const long Capacity = 10L * 1024 * 1024 * 1024;

        /// <summary>
        /// The date of the current terms; accepting older terms is refused.
        /// </summary>
        public static readonly DateTime TermsDate = new DateTime(2020, 1, 1);

        private readonly StubServer server;
        private readonly Dictionary<string, Account> accessTokens = new Dictionary<string, Account>();

        public AccountService(StubServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The storage token of each account that subscribed.
        /// </summary>
        public Dictionary<string, Account> StorageTokens { get; } = new Dictionary<string, Account>();

        /// <summary>
        /// Bytes stored by each account, for its space.
        /// </summary>
        public Func<Account, long> UsedSpace { get; set; } = account => 0;

        public void Handle(Exchange exchange)
        {
            if (exchange.Path == "/api/v1/maintenance/check")
            {
                Data(exchange, new JObject { ["maintenance"] = server.MaintenanceMessage != null, ["message"] = server.MaintenanceMessage });
                return;
            }
            if (server.MaintenanceMessage != null)
            {
                StubServer.Error(exchange, 503, "503", "Service Unavailable");
                return;
            }
            switch (exchange.Path)
            {
                case "/api/v1/auth/ncs/authorize":
                    Authorize(exchange);
                    return;
                case "/api/v1/user/accepttos":
                    AcceptTerms(exchange);
                    return;
            }
            Account account;
            var authorization = exchange.Header("Authorization") ?? string.Empty;
            if (!accessTokens.TryGetValue(authorization.Replace("Bearer ", string.Empty), out account))
            {
                StubServer.Error(exchange, 401, "401", "Invalid or missing token");
                return;
            }
            switch (exchange.Path)
            {
                case "/api/v1/auth/ncs/revoke":
                    accessTokens.Remove(authorization.Replace("Bearer ", string.Empty));
                    exchange.Reply(200, new JObject { ["message"] = "OK" });
                    return;
                case "/api/v1/user":
                    Data(exchange, new JObject { ["email"] = account.Email, ["firstname"] = account.Firstname, ["lastname"] = account.Lastname });
                    return;
                case "/api/v1/subscriptions/pogoplug":
                    Data(exchange, new JArray(Subscription(account)));
                    return;
                case "/api/v1/subscriptions/storage/auth":
                    // The storage token reports expires_in 3600, yet this stub never drops it, not
                    // even on revoke, and hands the same token back to every later request of that
                    // account, so a client that waits for expiry never sees one here.
                    var storageToken = StorageTokens.FirstOrDefault(pair => pair.Value == account).Key ?? Guid.NewGuid().ToString("N");
                    StorageTokens[storageToken] = account;
                    Data(exchange, new JObject
                    {
                        ["access_token"] = storageToken,
                        ["token_type"] = "Bearer",
                        ["api_host"] = "https://" + StorageHost,
                        ["expires_in"] = 3600,
                        ["subscriptions"] = new JArray(Subscription(account))
                    });
                    return;
            }
            StubServer.Error(exchange, 404, "404", "Not found");
        }

        private static void Data(Exchange exchange, JToken data)
        {
            exchange.Reply(200, new JObject { ["message"] = "OK", ["data"] = data });
        }

        private void Authorize(Exchange exchange)
        {
            var body = exchange.Json;
            var account = server.Accounts.FirstOrDefault(item => item.Email == (string)body["email"]);
            if (account == null)
            {
                StubServer.Error(exchange, 400, "login:7", "Email not found");
            }
            else if (account.Password != (string)body["password"])
            {
                StubServer.Error(exchange, 400, "login:4", "Email and password do not match");
            }
            else
            {
                var token = Guid.NewGuid().ToString("N");
                accessTokens[token] = account;
                Data(exchange, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
            }
        }

        private void AcceptTerms(Exchange exchange)
        {
            var body = exchange.Json;
            var email = (string)body["email"];
            var tos = (string)body["tos"];
            DateTime date;
            if (string.IsNullOrEmpty(email))
            {
                StubServer.Error(exchange, 400, "email:missing", "Email is missing");
            }
            else if (string.IsNullOrEmpty(tos))
            {
                StubServer.Error(exchange, 400, "tos:missing", "Terms date is missing");
            }
            else if (!DateTime.TryParse(tos, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
            {
                StubServer.Error(exchange, 400, "tos:invalid", "Terms date is invalid");
            }
            else if (!server.Accounts.Any(item => item.Email == email))
            {
                StubServer.Error(exchange, 404, "404", "Email not found");
            }
            else if (date < TermsDate)
            {
                StubServer.Error(exchange, 403, "403", "Terms are out of date");
            }
            else
            {
                exchange.Reply(200, new JObject { ["message"] = "OK" });
            }
        }

        /// <summary>
        /// The free plan: the space is real, and the plan is not paid for.
        /// </summary>
        private JObject Subscription(Account account)
        {
            long used = UsedSpace(account);
            return new JObject
            {
                ["id"] = 1,
                ["provider"] = "storage",
                ["type"] = "storage",
                ["state"] = "active",
                ["plan"] = new JObject { ["id"] = 1001, ["name"] = "Free", ["details"] = new JObject { ["capacity"] = Capacity, ["all_features"] = false },
                    ["price"] = new JObject { ["currency"] = "USD", ["monthly"] = 0, ["yearly"] = 0, ["monthly_formatted"] = "$0", ["yearly_formatted"] = "$0" } },
                ["space"] = new JObject { ["capacity"] = Capacity, ["used"] = used, ["free"] = Capacity - used }
            };
        }
    }
}
