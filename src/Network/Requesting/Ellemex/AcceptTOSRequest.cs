/*
 * Sends a request to accept the terms of service for an account's email on a given date, as a JSON
 * POST, and turns the server's error replies into ServerErrors values. The constructor joins the
 * shared server address with the endpoint path, and Encode builds the JSON body from the email and
 * date. CreateResponse supplies AcceptTOSResponse, whose TranslateErrorCode override maps failures
 * using both the HTTP status and the error code string.
 */
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace BackItUp.Network.Requesting.Ellemex
{
    internal class AcceptTOSRequest : EllemexRequest
    {
        private const string AcceptTOSApiUri = @"/api/v1/user/accepttos";

        public string email;
        public DateTime tos;

        public AcceptTOSRequest(string email, DateTime date)
            : base(RequestPriority.High)
        {
            this.email = email;
            tos = date;

            Uri = EllemexBackupServerUrl + AcceptTOSApiUri;
        }
        internal override void Encode()
        {
            JObject obj = new JObject
            {
                ["email"] = email,
                ["tos"] = tos
            };

            // The body has the two fields email and tos, and JObject stores tos as a date value
            // rather than as preformatted text.
            HttpRequest = new JSonRequest(Uri, obj, "post");
        }

        internal override void CreateResponse()
        {
            Response = new AcceptTOSResponse();
        }
    }

    internal class AcceptTOSResponse : EllemexResponse
    { 
        protected override ServerErrors TranslateErrorCode(ExceptionDetail exceptionDetail)
        {
            ServerErrors result = ServerErrors.UnknownError;

            // A 400 reply is refined by its error code string, while 404 and 403 map directly. Any
            // other status, or a 400 with an unrecognised code, stays UnknownError.
            switch (Code)
            {
                case (int)HttpStatusCode.BadRequest:
                    // A 400 reply with null exception detail leaves the result as UnknownError.
                    if (!exceptionDetail.IsNull())
                    {
                        switch(exceptionDetail.ErrorCode)
                        {
                            case "email:missing":
                                result = ServerErrors.AcceptTOSEmailMissing;
                                break;

                            case "tos:missing":
                                result = ServerErrors.AcceptTOSTosDateMissing;
                                break;

                            case "tos:invalid":
                                result = ServerErrors.AcceptTOSTosDateInvalid;
                                break;

                        }
                    }

                    break;

                case (int)HttpStatusCode.NotFound:
                    result = ServerErrors.AcceptTOSEmailNotFound;
                    break;
            
                case (int)HttpStatusCode.Forbidden:
                    result = ServerErrors.AcceptTOSTosDateOld;
                    break;
            }

            return result;
        }

    }
}
