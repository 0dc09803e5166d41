/*
 * Decodes a Drive file or folder resource from a successful JSON reply into File. IsFile records
 * which kind the request expected: true from GetFileRequest, false from CreateFolderRequest.
 * Decode doesn't read it.
 */
using System;
using BackItUp.NLogger;
using BackItUp.Network.Http;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class GeneralFileResponse : GoogleDriveResponse
    {
        public GeneralFileResponse(bool isFile):base()
        {
            this.IsFile = isFile;
        }

        public bool IsFile { get;private set; }

        public File File { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                JSonResponse jsonRes = this.HttpResponse as JSonResponse;
                if (jsonRes != null && jsonRes.Object != null)
                {
                    this.File = jsonRes.Object.ToObject<File>();
                }
            }
        }
    }
}
