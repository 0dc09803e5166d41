/*
 * Decodes a children or search reply: after the base decode, a successful JSON reply is converted
 * into a FileList.
 */
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;
using System;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    internal class ListChildrenResponse : GoogleDriveResponse
    {
        public FileList FileList { get; private set; }

        internal override void Decode()
        {
            base.Decode();
            if (IsSucceeded)
            {
                // The cast yields null for a non-JSON reply, and in that case FileList stays null,
                // as it does on failure.
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    this.FileList = jsonRes.Object.ToObject<FileList>();
                }
            }
        }
    }
}
