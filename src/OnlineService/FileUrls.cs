/*
 * Holds the links that a JSON file description carries, copying the keys "file", "upload",
 * "download", "thumbnail", "preview" and "stream" into string properties. A "headers" value is
 * copied into a string sequence. Every setter is private, so nothing outside the class can change
 * these values after the constructor has run.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BackItUp.Network.Requesting.Help;

namespace BackItUp.OnlineService
{
	public class FileUrls
	{
		public FileUrls(JObject jFileUrls)
		{
			FileUrl      = JSonHelper.GetJObjectPropStringValue(jFileUrls, "file");
			UploadUrl    = JSonHelper.GetJObjectPropStringValue(jFileUrls, "upload");
			DownloadUrl  = JSonHelper.GetJObjectPropStringValue(jFileUrls, "download");
			ThumbnailUrl = JSonHelper.GetJObjectPropStringValue(jFileUrls, "thumbnail");
			PreviewUrl   = JSonHelper.GetJObjectPropStringValue(jFileUrls, "preview");
			StreamUrl    = JSonHelper.GetJObjectPropStringValue(jFileUrls, "stream");
			// Unlike the URL keys, which are read as single strings, "headers" is read as a
			// sequence of string values.
			Headers      = JSonHelper.GetJObjectPropValues<string>(jFileUrls, "headers");
		}

		public string FileUrl {
			get;
			private set;
		}

		public string UploadUrl {
			get;
			private set;
		}

		public string DownloadUrl {
			get;
			private set;
		}

		public string ThumbnailUrl {
			get;
			private set;
		}

		public string PreviewUrl {
			get;
			private set;
		}

		public string StreamUrl {
			get;
			private set;
		}

		public IEnumerable<string> Headers {
			get;
			private set;
		}
	}
}
