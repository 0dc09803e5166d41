/*
 * Decodes one page of a children listing into a FileList.
 */
using BackItUp.Network.Http;
using BackItUp.OnlineService;
using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    /// <summary>
    /// https://dev.onedrive.com/items/list.htm
    /// </summary>
    class ListChildrenResponse : OneDriveResponse
    {
        /// <summary>
        /// Starts as an empty list, so callers get a non-null FileList even when the call failed or
        /// the body was not a JSON object. A successful decode replaces it.
        /// </summary>
        public FileList FileList { get; private set; } = new FileList();

        public ListChildrenResponse()
        { }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    FileList = jsonRes.Object.ToObject<FileList>();
                }
            }
        }
    }

}
