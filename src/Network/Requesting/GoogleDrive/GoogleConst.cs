/*
 * Shared constants for Drive requests: the root folder id, the folder MIME type, and header names
 * used for resumable uploads and ranged transfers.
 */
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    sealed class GoogleConst
    {
        public const string rootId = "root";
        public const string googleFolderMime = "application/vnd.google-apps.folder";
        /// <summary>
        /// InsertFileRequest sends this header with the file's content type.
        /// </summary>
        public const string requestHeaderContentType = "X-Upload-Content-Type";
        public const string requestHeaderContentLength = "X-Upload-Content-Length";
        public const string requestHeaderContentRange = "Content-Range";
        public const string requestHeaderRange = "Range";
    }
}
