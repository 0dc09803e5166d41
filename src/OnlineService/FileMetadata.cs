/*
 * Wraps a JSON metadata object, reading its "title" string once at construction into a read-only
 * Title.
 */
using Newtonsoft.Json.Linq;
using BackItUp.Network.Requesting.Help;

namespace BackItUp.OnlineService
{
	public class FileMetadata
	{
		public FileMetadata(JObject jMetadata)
		{
			Title = JSonHelper.GetJObjectPropStringValue(jMetadata, "title");
		}

		public string Title {
			get;
			private set;
		}
	}
}
