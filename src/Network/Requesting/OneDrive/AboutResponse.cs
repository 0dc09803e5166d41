/*
 * Turns a successful drive reply into an About object; the base OneDriveResponse handles the
 * failure case.
 */
using System;
using BackItUp.Network.Http;
namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// The response of.https://dev.onedrive.com/resources/drive.htm
    /// </summary>
    class AboutResponse : OneDriveResponse
    {
        public About About { get; private set; }

        public AboutResponse()
        { }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    // About stays null when the call failed or the body was not a JSON object.
                    // Properties absent from the reply keep their default values.
                    About = jsonRes.Object.ToObject<About>();
                }
            }
        }
    }
}
