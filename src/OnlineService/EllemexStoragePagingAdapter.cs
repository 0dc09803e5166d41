/*
 * Pages through storage listings: First sets the start offset, and Next starts after the items the
 * previous page returned, keeping its page size, sort, hidden flag and filter.
 */
using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
    internal class EllemexStoragePagingAdapter : IPagingAdapter
    {
        public IPagingEntry First(int maxCount, int offset, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null)
        {
            return new EllemexStoragePagingEntry { MaxCount = maxCount, Offset = offset, SortBy = sortBy, IsShowHidden = isShowHidden, Filter = filter };
        }

        public IPagingEntry Next(IPagingEntry prev)
        {
            var entry = prev as EllemexStoragePagingEntry;
            // Prev + this: reach end of results.
            if (entry.ResultOffset + entry.ResultCount >= entry.ResultTotal)
            {
                return null; // end of result set
            }
            else
            {
                // Example: ResultOffset 40 and ResultCount 20 with ResultTotal 75 give a next
                // Offset of 60; with ResultTotal 60 the check above returns null instead.
                return new EllemexStoragePagingEntry { MaxCount = entry.MaxCount, Offset = entry.ResultOffset + entry.ResultCount, SortBy = entry.SortBy, IsShowHidden = entry.IsShowHidden, Filter = entry.Filter };
            }
        }
    }
}
