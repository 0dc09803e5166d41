/*
 * Holds the session requests for the backup server. There is a JSON login with email and password,
 * a logout, and NCSAuthRequest, which sends any address and method with an optional JSON body and
 * headers. The login response maps the server's error code strings to ServerErrors values. A
 * successful logout clears the host info held by PogoStatus. NCSAuthRequest derives from Request
 * directly, and its response exposes the raw status code and JSON object instead of decoded
 * fields, so the caller interprets them.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Collections.Generic;
using BackItUp.Network.Requesting.EllemexStorage;

namespace BackItUp.Network.Requesting.Ellemex
{
    internal class LoginRequest : EllemexRequest
    {
        private const string LoginApiUri = @"/api/v1/auth/ncs/login";
        public LoginRequest(string username, string password)
            : base(RequestPriority.High)
        {
            this.UserName = username;
            this.Pasword = password;

            Uri = EllemexBackupServerUrl + LoginApiUri;

        }

        public string UserName { get; private set; }

        public string Pasword { get; private set; }

        internal override void Encode()
        {
            JObject obj = new JObject
            {
                ["email"] = UserName,
                ["password"] = Pasword
            };

            HttpRequest = new JSonRequest(Uri, obj, "post");
        }

        internal override void CreateResponse()
        {
            Response = new LoginResponse();
        }

    }

    internal class LoginResponse : EllemexResponse
    {
        /// <summary>
        /// This handles the same login codes as the authorize response, plus data:1, login:1 and
        /// login:2. A null detail or an unmatched code gives UnknownError, whatever the HTTP
        /// status.
        /// </summary>
        protected override ServerErrors TranslateErrorCode(ExceptionDetail exceptionDetail)
        {
            ServerErrors result = ServerErrors.UnknownError;

            if (!exceptionDetail.IsNull())
            {
                switch (exceptionDetail.ErrorCode)
                {
                    case "data:1":
                        result = ServerErrors.LoginDataMissing;
                        break;
                    case "login:1":
                        result = ServerErrors.LoginNicknameMissing;
                        break;
                    case "login:2":
                        result = ServerErrors.LoginPwdMissing;
                        break;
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


    internal class LogoutRequest : EllemexRequest
    {
        public const string LogoutUri = @"/api/v1/auth/ncs/logout";

        /// <summary>
        /// There is no Encode override, so the shape of the logout request comes from the base
        /// classes.
        /// </summary>
        public LogoutRequest() : base(RequestPriority.High)
        {
            Uri = EllemexBackupServerUrl + LogoutUri;
        }

        internal override void CreateResponse()
        {
            Response = new LogoutResponse();
        }
    }

    internal class LogoutResponse : EllemexResponse
    {
        internal override void Decode()
        {
            base.Decode();

            // The host info is cleared only after a successful logout, and a failed logout leaves
            // it as it was.
            if (!IsSucceeded)
            {
                return;
            }
            
            // Passes null for all three host values.
            PogoStatus.Instance.UpdateHostInfo(null, null, null);
        }
    }




    /// <summary>
    /// Api from Ellemex Backup Server
    /// </summary>
    internal class NCSAuthRequest : Request
    {
        private JObject contentObject;
        private string httpMethod = string.Empty;
        public NCSAuthRequest(string uri, JObject content, string method, RequestPriority priority)
            : base(priority)
        {
            Common.DiagnoseHelper.CheckString(uri, "Requet Uri is empty");
            this.Uri = uri;
            contentObject = content;
            httpMethod = method;

        }

        /// <summary>
        /// The headers are copied into a new list, so later changes to the caller's collection
        /// don't reach this request. A null or empty collection leaves requestHeaders untouched.
        /// </summary>
        public NCSAuthRequest(string uri, JObject content, string method, IEnumerable<KeyValuePair<string, string>> reqHeaders, RequestPriority priority)
            : this(uri, content, method, priority)
        {
            if (!reqHeaders.IsNullOrEmpty())
            {
                requestHeaders = new List<KeyValuePair<string, string>>(reqHeaders);
            }
        }

        internal override void Encode()
        {
            // With a body the request is sent as JSON, and without one as a plain HttpRequest
            // carrying only the method.
            if (contentObject != null)
            {
                HttpRequest = new JSonRequest(Uri, contentObject, httpMethod);
            }
            else
            {
                HttpRequest = new HttpRequest(Uri, httpMethod);
            }

            if (!requestHeaders.IsNullOrEmpty())
            {
                HttpRequest.Headers = requestHeaders;
            }
        }

        internal override void CreateResponse()
        {
            Response = new NCSAuthResponse();
        }
    }

    internal class NCSAuthResponse : Response
    {
        public JObject ResponseObject
        {
            get;
            private set;
        }

        public HttpStatusCode StatusCode
        {
            get;
            private set;
        }

        internal NCSAuthResponse()
        {

        }

        internal override void Decode()
        {
            // The status is read whether or not the call succeeded, so callers can see failure
            // codes. HttpResponse must already be set when Decode runs.
            StatusCode = this.HttpResponse.StatusCode;

            var jsonRes = this.HttpResponse as JSonResponse;
            if (jsonRes != null)
            {
                // ResponseObject stays null when the reply is not a JSON response.
                this.ResponseObject = jsonRes.Object;			
            }


        }

    }

}
