/*
 * Reads the upload session the server creates for a resumable upload; the base class fills Error
 * when the call fails.
 */
using BackItUp.Network.Http;
using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    class CreateUploadSessionResponse : OneDriveResponse
    {
        public CreateUploadSessionResponse()
        { }

        public UploadSession UploadSession { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    // UploadSession stays null unless the call succeeded with a JSON object body.
                    UploadSession = jsonRes.Object.ToObject<UploadSession>();
                }
            }
        }
    }
}
