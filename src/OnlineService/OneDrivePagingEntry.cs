/*
 * Minimal paging state: page size, item id and page URI.
 */
namespace BackItUp.OnlineService
{
    class OneDrivePagingEntry : IPagingEntry
    {
        public int MaxCount { get; set; }
        public string ItemId { get; set; }
        public string PageUri { get; set; }
    }
}
