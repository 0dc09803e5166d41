/*
 * JSON shapes used with Json.NET: a page of items with its link to the next page, the body for a
 * new folder, and a new file item with its name and conflict behavior.
 */
using Newtonsoft.Json;

namespace BackItUp.Network.Requesting.OneDrive
{
	internal class FileList
	{
		[JsonProperty("value")]
		public DriveItem[] Items { get; set; }

		/// <summary>
		/// Null when no further page exists.
		/// </summary>
		[JsonProperty("@odata.nextLink")]
		public string NextLink { get; set; }
	}

	public class FolderToCreate
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("folder")]
		public Folder Folder { get; set; }
	}

	public class FileItem
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("@microsoft.graph.conflictBehavior")]
		public string ConflictBehavior { get; set; }
	}

	public class FileToCreate
	{
		[JsonProperty("item")]
		public FileItem FileItem { get; set; }

		public FileToCreate()
        {

        }

		public FileToCreate(string name, ConflictBehavior conflictBehavior)
        {
			// The conflict behavior is sent as the enum member's name in lower case.
			FileItem = new FileItem
			{
				Name = name,
				ConflictBehavior = conflictBehavior.ToString().ToLower()
			};
        }
	}
}
