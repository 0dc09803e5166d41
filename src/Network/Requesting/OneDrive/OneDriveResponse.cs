/*
 * Base response for OneDrive calls. After the common decoding it fills Error from the body of a
 * failed reply, and it leaves successful replies to subclasses.
 */
using BackItUp.Network.Http;
using BackItUp.Network.Requesting.DriveBase;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class OneDriveResponse : DriveBaseResponse
    {
        public OneDriveResponse() : base(null)
        {
        }

        public OneDriveError Error { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (!IsSucceeded)
            {
                JSonResponse jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    try
                    {
                        // Tries the wrapped form {"error": {"code": ..., "message": ...}} first.
                        // If the body has no error property, this succeeds and Error is left null.
                        OneDriveResult result = jsonRes.Object.ToObject<OneDriveResult>();
                        Error = result.Error;
                    }
                    catch(Newtonsoft.Json.JsonException)
                    { //sometimes onedrive will return a full OneDriveError object
                        // A JsonException thrown here is not caught and propagates out of Decode.
                        Error = jsonRes.Object.ToObject<OneDriveError>();
                    }
                }
            }
        }
    }
}
