/*
 * Pairs an upload parameter with a request priority so both travel as one object, and the
 * constructor stores the two values as given, without checks.
 */
namespace BackItUp.OnlineService
{
    using BackItUp.Network.Requesting;

    class UploadFileAsyncCustomData
    {
        public OneDriveUploadParameter UploadParameter { get; set; }
        public RequestPriority RequestPriority { get; set; }

        public UploadFileAsyncCustomData(OneDriveUploadParameter uploadParameter, RequestPriority requestPriority)
        {
            UploadParameter = uploadParameter;
            RequestPriority = requestPriority;
        }
    }
}
