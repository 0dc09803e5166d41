using BackItUp.Network.Http;
using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    class CancelUploadSessionResponse : OneDriveResponse
    {
        public CancelUploadSessionResponse()
        { }

        /// <summary>
        /// A successful cancel has nothing to decode; failures are still filled in by the base
        /// Error handling.
        /// </summary>
        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null)
                {
                    var jObj = jsonRes.Object;
                }
            }
        }
    }
}
