using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// Carries one page request plus the server's reply; Offset is what was asked for, ResultOffset
    /// where the returned page actually starts.
    /// </summary>
    internal class EllemexStoragePagingEntry : IPagingEntry
    {
        public int MaxCount { get; set; }

        public int Offset { get; set; }

        public SortBy SortBy { get; set; }

        public bool IsShowHidden { get; set; }

        public string Filter { get; set; }

        /// <summary>
        /// Next pages from ResultOffset, not Offset, so a server that shifts the start still yields
        /// a contiguous walk.
        /// </summary>
        public int ResultOffset { get; set; }

        /// <summary>
        /// Total records in this result
        /// </summary>
        public int ResultCount { get; set; }

        /// <summary>
        /// Total items for the current filter.
        /// </summary>
        public int ResultTotal { get; set; }
    }
}
