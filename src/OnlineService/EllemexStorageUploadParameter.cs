/*
 * Carries what an upload needs: target URI, source stream, request headers and the cloud file, and
 * always reports itself as created.
 */
using System.Collections.Generic;
using System.IO;

namespace BackItUp.OnlineService
{
    internal class EllemexStorageUploadParameter : IUploadParameter
    {
        public bool IsCreated => true;

        public string FileUri { get; set; }

        public Stream File { get; set; }

        public IEnumerable<string> Headers { get; set; }

        public ICloudFile CloudFile { get; set; }
    }

}
