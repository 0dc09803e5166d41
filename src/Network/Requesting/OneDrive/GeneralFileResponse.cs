/*
 * Decodes a single drive item from a successful reply, for both file lookups and folder creation.
 */
using BackItUp.Network.Http;
using BackItUp.OnlineService;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{
    class GeneralFileResponse : OneDriveResponse
    {
      
        public GeneralFileResponse(bool isFile)
        {
            // IsFile is whatever the creating request passed: true from GetFileRequest and false
            // from CreateFolderRequest. It is never read from the reply.
            IsFile = isFile;
        }
        public bool IsFile { get; private set; }
        public DriveItem File { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                var jsonRes = HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    // File stays null if the call failed or the body was not a JSON object.
                    File = jsonRes.Object.ToObject<DriveItem>();
                }
            }
        }
    }
}
