/*
 * Holds the outcome of a OneDrive create request and turns it into upload parameters. The created
 * flag, upload URL and expected byte ranges are copied into a new parameter object along with the
 * caller's stream, so the upload step gets them together.
 */
namespace BackItUp.OnlineService
{
    using System.Collections.Generic;
    using System.IO;
    using BackItUp.Network.Requesting.OneDrive;

    class OneDriveCreateResult : ICreateResult
    {
        public bool IsStreamUploaded { get; set; }
        public bool IsCreated { get; set; }
        public CloudFile CloudFile { get; set; }
        /// <summary>
        /// File returns the same object as CloudFile through the interface type, so setting
        /// CloudFile also changes File.
        /// </summary>
        public ICloudFile File { get => CloudFile; }
        public string UploadUrl { get; set; }
        public IList<string> NextExpectedRanges { get; set; }

        public IUploadParameter CreateUploadParemeter(Stream fileStream)
        {
            // The parameter's FileUri takes UploadUrl, not this result's own FileUri, and the
            // NextExpectedRanges list is shared by reference rather than copied.
            return new OneDriveUploadParameter
            {
                IsCreated = IsCreated,
                FileUri = UploadUrl,
                File = fileStream,
                NextExpectedRanges = NextExpectedRanges
            };
        }

        public OneDriveError Error { get; set; }

        public string FileUri { get; set; }
    }
}
