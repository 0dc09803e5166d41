/*
 * A settable record of paging state for a OneDrive item: size limit, item id, page URI or token,
 * name and request priority.
 */
namespace BackItUp.OnlineService
{
    using BackItUp.Network.Requesting;

    class OneDriveItemPagingEntry : IPagingEntry
    {
        public int MaxCount { get; set; }
        public string ItemId { get; set; }
        public string PageUri { get; set; }
        public string PageToken { get; set; }
        public string Name { get; set; }
        public RequestPriority Priority { get; set; }
    }
}
