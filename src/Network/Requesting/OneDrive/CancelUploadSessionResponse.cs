using System;
namespace BackItUp.Network.Requesting.OneDrive
{
    class CancelUploadSessionResponse : OneDriveResponse
    {
        public CancelUploadSessionResponse()
        { }

        /// <summary>
        /// A successful cancel has nothing to decode; failures are still filled in by the base
        /// Error handling.
        /// </summary>
        internal override void Decode()
        {
            base.Decode();
        }
    }
}
