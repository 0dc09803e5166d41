/*
 * Handles a Drive download as it streams. Each progress report goes to the base first; then the
 * response stream is cleared and the running byte count is stored in TotalDowloadedLength.
 * PartDataStream exposes the current response stream.
 */
using System.IO;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    class DownloadFileResponse : GoogleDriveResponse
    {
        public long TotalDowloadedLength { get; private set; }
        /// <summary>
        /// The file uri to Download
        /// </summary>
        public string ItemUrl { get; private set; }

        public DownloadFileResponse(string itemUrl):base()
        {
            this.ItemUrl = itemUrl;
        }

        public Stream PartDataStream { get { return ResponseStream; } }

        protected override void ReportProgressing(long sended, long total, int latestSize)
        {
            base.ReportProgressing(sended, total, latestSize);
            CleanResponseStream();
            // sended is the cumulative count, so this holds the total so far, not the latest chunk
            // size.
            TotalDowloadedLength = sended;
        }
    }
}
