/*
 * Reads the reply to a resume query. On success it reports the byte range the server holds, and on
 * failure it flags whether the upload must restart.
 */
using BackItUp.Network.Common;
using System;
using System.Net;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class ResumeUploadResponse : GoogleDriveResponse
    {
        public ResumeUploadResponse()
            : base()
        {
        }

        public bool NeedRestart { get; private set; }

        public long RangeStart { get; private set; }

        public long RangeEnd { get; private set; }


        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                // RangeStart and RangeEnd are set only on success; otherwise they keep their
                // default of zero.
                var range = RangeHelper.Parse(GetResponseHeader(GoogleConst.requestHeaderRange));
                RangeStart = range.Start;
                RangeEnd = range.End;
                return;
            }

            // Only a 404 sets NeedRestart; any other failure leaves it false.
            NeedRestart = Code == (int)HttpStatusCode.NotFound;
        }
    }
}
