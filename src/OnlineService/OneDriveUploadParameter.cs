/*
 * Bundles what an upload call needs: target URI, content type, data stream, created flag and the
 * expected byte ranges.
 */
namespace BackItUp.OnlineService
{
    using System.Collections.Generic;
    using System.IO;

    class OneDriveUploadParameter: IUploadParameter
    {
        public bool IsCreated { get; set; }
        public string FileUri { get; set; }
        public string ContentType { get; set; }
        public Stream File { get; set; }
        public IList<string> NextExpectedRanges { get; set; }
    }
}
