/*
 * On success, deserializes the JSON reply into a GoogleTokenResponse held in Token. On failure
 * Token stays null and the base Error is filled.
 */
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class GetTokenResponse : GoogleDriveResponse
    {
        public GoogleTokenResponse Token { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                JSonResponse jsonRes = this.HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    Token = jsonRes.Object.ToObject<GoogleTokenResponse>();
                }
            }
        }
    }
}
