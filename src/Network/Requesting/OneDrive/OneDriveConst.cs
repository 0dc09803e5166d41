/*
 * Shared constant strings: the item id that addresses the drive root, the content range and length
 * header names, and one custom header name.
 */
namespace BackItUp.Network.Requesting.OneDrive
{
    sealed class OneDriveConst
    {
        public const string RootId = "root";

        public const string RequestHeaderContentRange = "Content-Range";

        public const string RequestHeaderContentLength = "Content-Length";

        public const string RequestHeaderCustomSupportSeekStream = "X-Custom-SupportSeekStream";
    }
}
