/*
 * Maps an item's JSON fields onto properties through Json.NET property names. The folder and root
 * fields are objects that appear only for that kind of item, so IsDir and IsRoot report whether
 * they are present.
 */
using Newtonsoft.Json;
using System;

namespace BackItUp.Network.Requesting.OneDrive
{

	public class DriveItem
	{
		[JsonProperty("createdDateTime")]
		public DateTimeOffset CreatedDateTime { get; set; }

		[JsonProperty("lastModifiedDateTime")]
		public DateTimeOffset LastModifiedDateTime { get; set; }

		[JsonProperty("deleted")]
		public string Deleted { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("file")]
		public File File { get; set; }

		/// <summary>
		/// The download address is read from the annotation property rather than from a plain
		/// field.
		/// </summary>
		[JsonProperty("@microsoft.graph.downloadUrl")]
		public string DownloadUrl { get; set; }

		[JsonProperty("folder")]
		public Folder Folder { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Nullable, so a reply without a size leaves it null instead of zero.
		/// </summary>
		[JsonProperty("size")]
		public Int64? Size { get; set; }

		[JsonProperty("parentReference")]
		public ParentReference ParentReference { get; set; }

		[JsonProperty("root")]
		public Root Root { get; set; }

		public bool IsDir()
		{
			return Folder != null;
		}

        public bool IsRoot()
        {
            return Root != null;
        }
    }
}
