using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;
using System;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class ListChildrenResponse : GoogleDriveResponse
    {
        public FileList FileList { get; private set; }

        /// <summary>
        /// FileList stays null when the call failed or the body is not a JSON object.
        /// </summary>
        internal override void Decode()
        {
            base.Decode();
            if (IsSucceeded)
            {
                var o = HttpResponse as JSonResponse;
                if (o != null && o.Object != null)
                {
                    this.FileList = o.Object.ToObject<FileList>();
                }
            }
        }
    }
}
