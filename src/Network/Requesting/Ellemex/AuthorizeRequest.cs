/*
 * Gets an access token through a password grant. The request posts the client id and secret, the
 * machine name, the email and the password as JSON. The response reads the token and its type from
 * the reply's "data" object and maps login error codes. The machine name is resolved once per
 * process in the static constructor and then reused by every request.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;
using BackItUp.Network.Requesting.Help;
using System;
using System.Net;

namespace BackItUp.Network.Requesting.Ellemex
{
    internal class AuthorizeRequest : EllemexRequest
    {
        private static readonly string machineName;
        private const string AuthorizeApiUri = @"/api/v1/auth/ncs/authorize";
        /// <summary>
        /// The fallback order is Environment.MachineName, then the DNS host name, then the fixed
        /// text "Your Computer", so client_name is never null or empty.
        /// </summary>
        static AuthorizeRequest()
        {
            machineName = Environment.MachineName;
            if (string.IsNullOrEmpty(machineName))
            {
                machineName = Dns.GetHostName();
                if (string.IsNullOrEmpty(machineName))
                {
                    machineName = "Your Computer";
                }
            }
        }

        public AuthorizeRequest(string username, string password)
            : base(RequestPriority.High)
        {
            this.UserName = username;
            this.Pasword = password;

            Uri = EllemexBackupServerUrl + AuthorizeApiUri;
        }

        public string UserName { get; private set; }

        public string Pasword { get; private set; }

        internal override void Encode()
        {
            // grant_type is sent as the enum member's name, produced by ToString.
            JObject obj = new JObject
            {
                ["client_id"] = CloudClientKeys.ClientId,
                ["client_secret"] = CloudClientKeys.ClientSecret,
                ["client_name"] = machineName,
                ["grant_type"] = Grant_Type.password.ToString(),
                ["email"] = UserName,
                ["password"] = Pasword
            };

            HttpRequest = new JSonRequest(Uri, obj, "post");
        }

        internal override void CreateResponse()
        {
            Response = new AuthorizeResponse();
        }
    }

    internal class AuthorizeResponse : EllemexResponse
    {
        public string Token { get; private set; }

        public string TokenType { get; private set; }

        internal override void Decode()
        {
            // base.Decode runs first so that IsSucceeded reflects this reply before the token
            // fields are read.
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                // Token and TokenType stay null when the call fails, the reply isn't JSON, or
                // there is no "data" object, so callers must check them.
                if (jsonRes != null && jsonRes.Object != null)
                {
                    JObject jsonObj = JSonHelper.GetJObjectPropValue<JObject>(jsonRes.Object, "data");
                    if (!jsonObj.IsNull())
                    {
                        Token = JSonHelper.GetJObjectPropStringValue(jsonObj, "access_token");
                        TokenType = JSonHelper.GetJObjectPropStringValue(jsonObj, "token_type");
                    }
                }
            }
        }

        protected override ServerErrors TranslateErrorCode(ExceptionDetail exceptionDetail)
        {
            ServerErrors result = ServerErrors.UnknownError;

            // This ignores the HTTP status and maps only by the error code string. A null detail
            // or an unmatched code gives UnknownError.
            if (!exceptionDetail.IsNull())
            {
                switch (exceptionDetail.ErrorCode)
                {
                    case "login:3":
                        result = ServerErrors.LoginInactived;
                        break;
                    case "login:4":
                        result = ServerErrors.LoginEmailPwdDismatched;
                        break;
                    case "login:7":
                        result = ServerErrors.LoginEmailNotFound;
                        break;
                    case "login:6":
                        result = ServerErrors.LoginAcceptNewTOS;
                        break;
                }
            }

            return result;
        }
    }
}
