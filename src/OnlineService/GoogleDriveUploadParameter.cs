/*
 * Carries a Google Drive content upload: target URI, content type, creation flag and data stream.
 */
using System.IO;

namespace BackItUp.OnlineService
{
	internal class GoogleDriveUploadParameter : IUploadParameter
	{
		public bool IsCreated
		{
			get;
			set;
		}

		public string FileUri
		{
			get;
			set;
		}

		public string ContentType
		{
			get;
			set;
		}

		public Stream File
		{
			get;
			set;
		}
	}
}
