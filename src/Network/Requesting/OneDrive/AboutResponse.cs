using Newtonsoft.Json.Linq;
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

        /// <summary>
        /// About stays null on failure or when the body is not JSON.
        /// </summary>
        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonObj = HttpResponse as JSonResponse;
                if (jsonObj != null && jsonObj.Object != null)
                {
                    About = (jsonObj.Object as JToken).ToObject<About>();
                }
            }
        }
    }
}
