/*
 * Maps a successful me reply onto Profile, whose Email property picks one usable address.
 */
using BackItUp.Network.Http;
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class GetUserInfoResponse : OneDriveResponse
    {
        public Profile UserInfo { get; private set; }
        public GetUserInfoResponse()
        { }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    // UserInfo stays null unless the call succeeded with a JSON object body.
                    UserInfo = jsonRes.Object.ToObject<Profile>();
                }
            }
        }
    }
}
