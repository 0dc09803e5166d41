/*
 * Error type of the online service layer. Beside the user-facing message it carries an
 * OnlineServiceErrors code, a server error and a separate debug message.
 */
using System;
using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
    public class CloudServiceException : System.Exception
    {
        public OnlineServiceErrors ErrorCode { get; private set; }

        public ServerErrors ServiceError { get; internal set; }

        public string DebugMessage { get; internal set; }

        /// <summary>
        /// For callers that already know the error code; ServiceError keeps its default value here.
        /// </summary>
        public CloudServiceException(OnlineServiceErrors error, string message, string debugMessage)
            : base(message)
        {
            ErrorCode = error;
            DebugMessage = debugMessage;
        }

        /// <summary>
        /// ErrorCode is chosen from the type of the inner exception: TimeoutException gives
        /// TimeoutError, WebException gives NetworkError, anything else (null included) gives
        /// InternalError. ServiceError is set to UnknownError.
        /// </summary>
        public CloudServiceException(System.Exception innerEx, string message, string debugMessage)
            : base(message, innerEx)
        {
            Init(innerEx, message, debugMessage);
        }

        private void Init(System.Exception innerEx, string message, string debugMessage)
        {
            ServiceError = ServerErrors.UnknownError;
            if (innerEx is TimeoutException)
            {
                ErrorCode = OnlineServiceErrors.TimeoutError;
            }
            else if (innerEx is System.Net.WebException)
            {
                ErrorCode = OnlineServiceErrors.NetworkError;
            }
            else
            {
                ErrorCode = OnlineServiceErrors.InternalError;
            }

            DebugMessage = debugMessage;
        }

        /// <summary>
        /// Prints the code, server error, debug text and full inner exception, or the word null
        /// when there is none; Message itself is left out.
        /// </summary>
        public override string ToString()
        {
            return String.Format("CloudServiceException ErrorCode={0}, ServiceError={1}, DebugMessage={2}\nInner Exception={3}",
                this.ErrorCode, this.ServiceError, this.DebugMessage, InnerException != null ? InnerException.ToString() : "null");
        }
    }
}
