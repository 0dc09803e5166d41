/*
 * Carries the outcome of creating a cloud file and turns it into parameters for uploading content.
 * The create result holds the created file, name, parent id and content type;
 * CreateUploadParemeter copies these, the file's cloud id and a caller-supplied stream into an
 * upload parameter, whose IsCreated then reflects whether that cloud id was set.
 */
using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
    class AmazonDriveUploadParameter : IUploadParameter
    {
        /// <summary>
        /// Null or empty cloud id counts as not created.
        /// </summary>
        public bool IsCreated { get { return !string.IsNullOrEmpty(CloudId); } }

        public string CloudId { get; set; }
        public string FileUri { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string StreamContentType { get; set; }
        public System.IO.Stream File { get; set; }
    }

    class AmazonDriveCreateResult : ICreateResult
    {
        public bool IsStreamUploaded { get; set; }

        /// <summary>
        /// Needs both a file object and a non-empty cloud id on it.
        /// </summary>
        public bool IsCreated { get { return File != null && !string.IsNullOrEmpty(File.CloudId); } }

        public ICloudFile File { get; set; }

        public string Name { get; set; }

        public string ParentId { get; set; }

        public string StreamContentType { get; set; }

        public IUploadParameter CreateUploadParemeter(System.IO.Stream fileStream)
        {
            return new AmazonDriveUploadParameter
            {
                CloudId = File != null ? File.CloudId : null,
                Name = Name,
                ParentId = ParentId,
                StreamContentType = StreamContentType,
                File = fileStream
            };
        }
    }
}
