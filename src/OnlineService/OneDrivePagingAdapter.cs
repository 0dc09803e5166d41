/*
 * Builds the sequence of OneDrive paging entries. First makes an entry that carries only the page
 * size, and Next copies the item id, size and page URI forward until no page URI is set.
 */
namespace BackItUp.OnlineService
{
    using BackItUp.Network.Common;

    class OneDrivePagingAdapter : IPagingAdapter
    {
        /// <summary>
        /// Offset, sort order, hidden flag and filter are accepted but not used, and the returned
        /// entry has no ItemId or PageUri.
        /// </summary>
        public IPagingEntry First(int maxCount, int offset, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null)
        {
            return new OneDrivePagingEntry { MaxCount = maxCount };
        }

        public IPagingEntry Next(IPagingEntry prev)
        {
            var oneDrivePagingEntry = prev as OneDrivePagingEntry;
            // A null PageUri ends paging by returning null, which is what happens to an entry
            // straight from First unless PageUri is set on it.
            if (oneDrivePagingEntry.PageUri == null)
            {
                return null;
            }

            return new OneDrivePagingEntry
            {
                ItemId = oneDrivePagingEntry.ItemId,
                MaxCount = oneDrivePagingEntry.MaxCount,
                PageUri = oneDrivePagingEntry.PageUri
            };
        }
    }
}
