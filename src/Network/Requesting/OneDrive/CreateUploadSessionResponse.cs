using BackItUp.Network.Http;
using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// UploadSession stays null on failure or when the body is not JSON.
    /// </summary>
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
                var jsonObj = HttpResponse as JSonResponse;
                if (jsonObj != null && jsonObj.Object != null)
                {
                    UploadSession = (jsonObj.Object as Newtonsoft.Json.Linq.JToken).ToObject<UploadSession>();
                }
            }
        }
    }
}
