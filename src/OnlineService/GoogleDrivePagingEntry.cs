/*
 * Paging state for one Google Drive listing: page size plus continuation token and URI.
 */
namespace BackItUp.OnlineService
{
	internal class GoogleDrivePagingEntry : IPagingEntry
	{
		public int MaxCount
		{
			get;
			set;
		}

		public string ItemId
		{
			get;
			set;
		}

		public string PageUri
		{
			get;
			set;
		}

		public string PageToken
		{
			get;
			set;
		}
	}
}
