/*
 * Maps a successful token reply onto OneDriveTokenResponse; Token stays null on failure or when
 * the body is not a JSON object.
 */
using BackItUp.Network.Http;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class GetTokenResponse : OneDriveResponse
    {
        public OneDriveTokenResponse Token { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    Token = jsonRes.Object.ToObject<OneDriveTokenResponse>();
                }
            }
        }

        public GetTokenResponse()
        {

        }
    }
}
