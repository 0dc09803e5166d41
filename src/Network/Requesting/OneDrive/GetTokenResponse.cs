using BackItUp.Network.Http;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// Token stays null when the call failed or the body is not JSON.
    /// </summary>
    class GetTokenResponse : OneDriveResponse
    {
        public OneDriveTokenResponse Token { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonObj = HttpResponse as JSonResponse;
                if (jsonObj != null && jsonObj.Object != null)
                {
                    Token = (jsonObj.Object as Newtonsoft.Json.Linq.JToken).ToObject<OneDriveTokenResponse>();
                }
            }
        }

        public GetTokenResponse()
        {

        }
    }
}
