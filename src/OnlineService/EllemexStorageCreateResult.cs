/*
 * Reports a storage create as already done and builds the upload parameter from its CloudFile.
 */
using System.IO;

namespace BackItUp.OnlineService
{
    internal class EllemexStorageCreateResult : ICreateResult
    {
        public bool IsStreamUploaded { get; set; } = false;

        public bool IsCreated => true;

        public CloudFile CloudFile { get; set; }

        public ICloudFile File => CloudFile;

        /// <summary>
        /// CloudFile must be set before this call; its DownloadUrl becomes the upload target and
        /// its Headers pass straight through.
        /// </summary>
        public IUploadParameter CreateUploadParemeter(Stream fileStream)
        {
            return new EllemexStorageUploadParameter()
            {
                FileUri = CloudFile.DownloadUrl,
                File = fileStream,
                Headers = CloudFile.Headers,
                CloudFile = File
            };
        }
    }
}
