/*
 * Builds paging cursors for listings: First starts a cursor carrying only the page size, ignoring
 * offset, sort, hidden and filter arguments. Next copies item id, size and page token into a new
 * cursor, returning null when the previous cursor has no page token, which ends paging.
 */
using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
    class AmazonDrivePagingEntry : IPagingEntry
    {
        public int MaxCount { get; set; }

        public string ItemId { get; set; }

        public string PageToken { get; set; }
    }

    class AmazonDrivePagingAdapter : IPagingAdapter
    {
        public IPagingEntry First(int maxCount, int offset, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null)
        {
            return new AmazonDrivePagingEntry
            {
                MaxCount = maxCount
            };
        }

        public IPagingEntry Next(IPagingEntry prev)
        {
            // Expects the entry produced by this adapter.
            var entry = prev as AmazonDrivePagingEntry;
            if (entry.PageToken == null)
                return null;

            // A fresh cursor is returned, leaving the previous entry unchanged.
            return new AmazonDrivePagingEntry
            {
                ItemId = entry.ItemId,
                MaxCount = entry.MaxCount,
                PageToken = entry.PageToken,
            };
        }
    }
}
