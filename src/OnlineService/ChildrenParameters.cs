/*
 * Holds one page of child entries, with its offset, count, total and the entry for the next page.
 */
using System.Collections.Generic;

namespace BackItUp.OnlineService
{
	public class ChildrenParameters
	{
		public int Offset { get; set; }
		public int Count { get; set; }
		public int TotalCount { get; set; }
		public IPagingEntry NextPagingEntry { get; set; }
		public IEnumerable<ICloudFile> Children { get; set; }
	}
}
