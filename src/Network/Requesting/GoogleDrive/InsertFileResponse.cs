/*
 * On success, takes the Location header from the reply, which is the URI of the resumable upload
 * session. File is the metadata passed in by InsertFileRequest, not parsed from the reply.
 */
using BackItUp.NLogger;
using BackItUp.Network.Requesting.Help;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class InsertFileResponse : GoogleDriveResponse
    {
        private const string locationHeader = "Location";

        public InsertFileResponse() : base() { }

        public File File { get; set; }

        public string Location { get; private set; }

        internal override void Decode()
        {
            base.Decode();

            if (IsSucceeded)
            {
                this.Location = GetResponseHeader(locationHeader);
            }
        }

    }
}
