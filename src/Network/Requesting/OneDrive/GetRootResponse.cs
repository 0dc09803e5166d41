using BackItUp.Network.Http;
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// The response of.https://dev.onedrive.com/resources/item.htm
    /// </summary>
    class GetRootResponse : OneDriveResponse
    {
        /// <summary>
        /// Gets the root of these items. Read only.
        /// </summary>
        /// <returns>
        /// The root.
        /// </returns>
        public DriveItem Root { get; private set; }


        public GetRootResponse()
        { }

        /// <summary>
        /// Root stays null when the call failed or the body is not JSON.
        /// </summary>
        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    Root = jsonRes.Object.ToObject<DriveItem>();
                }
            }
        }
    }
}
