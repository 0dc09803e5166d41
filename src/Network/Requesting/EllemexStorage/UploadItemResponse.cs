/*
 * Response to an upload that only records which file id or item URI was targeted; progress reports
 * pass through to the base unchanged.
 */
using BackItUp.Network.Http;
using BackItUp.Network.Common;
using Newtonsoft.Json.Linq;
using BackItUp.Network.Requesting.Ellemex;

namespace BackItUp.Network.Requesting.EllemexStorage
{
    class UploadItemResponse : EllemexResponse
    {
        public UploadItemResponse(string cloudIdentity)
        {
            CloudIdentity = cloudIdentity;
        }

        public string CloudIdentity { get; private set; }

        /// <summary>
        /// Forwards its three arguments to the base as they are.
        /// </summary>
        protected override void ReportProgressing(long sended, long total, int latestSize)
        {
            base.ReportProgressing(sended, total, latestSize);
        }
    }
}
