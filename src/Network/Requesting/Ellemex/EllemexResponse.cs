/*
 * Turns an HTTP reply from the Ellemex service into a success flag, a numeric status, a
 * ServerErrors value and the server's message and detail fields. Decode first calls GetIsSucceed,
 * which sets these from the HTTP status alone. For a failed reply with a parsed JSON body, it then
 * reads one error detail through GetExceptionDetail and maps it with TranslateErrorCode, which
 * subclasses may override. Any exception thrown while decoding is stored in Exception instead of
 * propagating. ExplainException turns that stored exception into a network or unknown error code.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using BackItUp.Network.Common;
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.Help;
using BackItUp.NLogger;
using BackItUp.Network.Requesting.EllemexStorage;

namespace BackItUp.Network.Requesting.Ellemex
{
    class EllemexResponse : Response
    {
        public int Code { get; protected set; }
        public ServerErrors ServerErrorCode { get; protected set; }
        public string Message { get; protected set; }
        /// <summary>
        /// Code string from the chosen exception detail of a failed JSON reply; it stays unset for
        /// successful or non-JSON replies.
        /// </summary>
        public string DetailCode { get; private set; }
        public string DetailMessage { get; protected set; }
        /// <summary>
        /// True only for HTTP 401, whatever the body says.
        /// </summary>
        public bool IsUnauthorized { get; protected set; }

        /// <summary>
        /// Filled by GetExceptionDetail from the reply's debug_info/stack_trace lookup, on either
        /// branch there.
        /// </summary>
        public string DebugInfo { get; private set; }

        internal override void Decode()
        {
            try
            {
                JSonResponse jsonRes = this.HttpResponse as JSonResponse;

                // Must run before the body is read: it sets Code, which the default
                // TranslateErrorCode casts, and IsSucceeded, which the failure branch below tests.
                this.GetIsSucceed();

                if (jsonRes != null && jsonRes.Object != null)
                {

                    JObject jObj = jsonRes.Object;
                    LogHelper.OnlineLogger.Debug(jObj);

                    this.Message = JSonHelper.GetJObjectPropStringValue(jObj, "message");

                    if (!this.IsSucceeded)
                    {
                        LogHelper.OnlineLogger.Info("Reponse Json: " + jObj);
                        ExceptionDetail exDetail = GetExceptionDetail(jObj);
                        ServerErrorCode = TranslateErrorCode(exDetail);
                        if (exDetail != null)
                        {
                            this.DetailCode = exDetail.ErrorCode;
                            this.DetailMessage = exDetail.ErrorMsg;
                            // A 503 whose detail carries code "503" and the text "Service
                            // Unavailable" is reported as ServiceInMentance instead of
                            // ServiceUnavailable.
                            if (ServerErrorCode == ServerErrors.ServiceUnavailable)
                            {
                                if (DetailCode == ((int)HttpStatusCode.ServiceUnavailable).ToString() &&
                                    DetailMessage == "Service Unavailable")
                                {
                                    ServerErrorCode = ServerErrors.ServiceInMentance;
                                }
                            }
                        }
                    }
                }
                else if (jsonRes == null)
                {
                    ServerErrorCode = (ServerErrors)this.HttpResponse.StatusCode;
                    Message = this.HttpResponse.OriginalResponse.StatusDescription;
                }
            }
            catch (Exception e)
            {
                // Decoding failures are kept in Exception, not rethrown; ExplainException reads
                // that field.
                Exception = e;
            }
        }

        /// <summary>
        /// Marks the response failed and chooses an error code from the stored Exception. A
        /// WebException gives GeneralNetworkError and any other exception gives UnknownError. With
        /// no exception stored, it also sets UnknownError, together with a fixed message.
        /// </summary>
        protected override void ExplainException()
        {
            this.IsSucceeded = false;
            if (Exception != null)
            {
                LogHelper.OnlineLogger.InfoFormat("Explain exception : {0}", Exception.ToString());
                if (Exception is WebException)
                {
                    ServerErrorCode = ServerErrors.GeneralNetworkError;
                    return;
                }
                else
                {
                    ServerErrorCode = ServerErrors.UnknownError;
                }
            }
            else
            {
                ServerErrorCode = ServerErrors.UnknownError;
                Message = "Exception is null, can't explain exception";
                LogHelper.OnlineLogger.Debug(Message);
            }
        }

        /// <summary>
        /// The default mapping ignores the detail and casts the HTTP status, so a 503 becomes the
        /// ServerErrors value numbered 503.
        /// </summary>
        protected virtual ServerErrors TranslateErrorCode(ExceptionDetail exceptionDetail)
        {
            return (ServerErrors)Code;
        }

        protected void GetIsSucceed()
        {
            this.Code = (int)this.HttpResponse.StatusCode;
            // Example: 204 with no exception succeeds and sets NoError; 301 or 404 fails, and 404
            // gives ServerErrorCode (ServerErrors)404.
            this.IsSucceeded = Code < 300 && this.Exception == null;

            if (this.IsSucceeded)
            {
                ServerErrorCode = ServerErrors.NoError;
            }
            else
            {
                this.ServerErrorCode = (ServerErrors)this.HttpResponse.StatusCode;
            }
            this.IsUnauthorized = this.HttpResponse.StatusCode == HttpStatusCode.Unauthorized;
        }

        /// <summary>
        /// Reads code and message from the first entry of details.exception_details, or from
        /// details itself when that array is missing or empty. It always returns a new
        /// ExceptionDetail, even if both fields came back unset, and logs it as an error unless
        /// IsNull() holds for it.
        /// </summary>
        protected ExceptionDetail GetExceptionDetail(JObject jObj)
        {
            ExceptionDetail exceptionDetail = null;

            JObject details = JSonHelper.GetJObjectPropValue<JObject>(jObj, "details");
            JArray exceptionDetails = JSonHelper.GetJObjectPropValue<JArray>(details, "exception_details");

            string code = null;
            string message = null;
            if (exceptionDetails == null || !exceptionDetails.Any())
            {
                code = JSonHelper.GetJObjectPropStringValue(details, "code");
                message = JSonHelper.GetJObjectPropStringValue(details, "message");
                this.DebugInfo = JSonHelper.GetJObjectPropStringValue(jObj, "debug_info/stack_trace");
            }
            else
            {
                // Only the first array entry is used. If that entry isn't a JSON object, the as
                // cast makes firstDetail null.
                var firstDetail = exceptionDetails.FirstOrDefault() as JObject;
                code = JSonHelper.GetJObjectPropStringValue(firstDetail, "code");
                message = JSonHelper.GetJObjectPropStringValue(firstDetail, "message");
                this.DebugInfo = JSonHelper.GetJObjectPropStringValue(jObj, "debug_info/stack_trace");
            }
            exceptionDetail = new ExceptionDetail
            {
                ErrorMsg = message,
                ErrorCode = code
            };

            if (!exceptionDetail.IsNull())
            {
                LogHelper.OnlineLogger.Error(exceptionDetail.ToString());
            }

            return exceptionDetail;
        }

        /// <summary>
        /// One error's code and message; both start as empty strings until set.
        /// </summary>
        protected class ExceptionDetail
        {
            public string ErrorCode { get; set; }
            public string ErrorMsg { get; set; }

            public ExceptionDetail()
            {
                ErrorCode = string.Empty;
                ErrorMsg = string.Empty;
            }

            public override string ToString()
            {
                // Example output: Code:503 ; Detail:Service Unavailable.
                return string.Format("Code:{0} ; Detail:{1}", ErrorCode, ErrorMsg);
            }
        }
    }
}
