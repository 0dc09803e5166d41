/*
 * Response to an upload cancel; only the base success and error decoding apply.
 */
using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    class CancelUploadSessionResponse : OneDriveResponse
    {
        public CancelUploadSessionResponse()
        { }
    }
}
