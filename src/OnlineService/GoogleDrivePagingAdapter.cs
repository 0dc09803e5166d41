/*
 * Builds Google Drive paging entries, where later pages follow a token and URI rather than an
 * offset.
 */
using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
	internal class GoogleDrivePagingAdapter : IPagingAdapter
	{
		/// <summary>
		/// Only maxCount is used; offset, sort order, hidden flag and filter are ignored.
		/// </summary>
		public IPagingEntry First(int maxCount, int offset, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null)
		{
			return new GoogleDrivePagingEntry()
			{
				MaxCount = maxCount
			};
		}

		/// <summary>
		/// prev must be a GoogleDrivePagingEntry, since the cast result is used unchecked; returns
		/// null when the token or URI is missing.
		/// </summary>
		public IPagingEntry Next(IPagingEntry prev)
		{
			var googlePaging = prev as GoogleDrivePagingEntry;
			if (googlePaging.PageToken == null || googlePaging.PageUri == null)
			{
				return null;
			}

			return new GoogleDrivePagingEntry()
			{
				ItemId = googlePaging.ItemId,
				MaxCount = googlePaging.MaxCount,
				PageUri = googlePaging.PageUri,
				PageToken = googlePaging.PageToken
			};
		}
	}
}
