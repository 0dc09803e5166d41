/*
 * Holds the outcome of a Google Drive create request and turns it into the parameters needed to
 * upload the file's content.
 */
using System.IO;

using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
	internal class GoogleDriveCreateResult : ICreateResult
	{
		public bool IsStreamUploaded
		{
			get;
			set;
		}

		public bool IsCreated
		{
			get;
			set;
		}

		public CloudFile CloudFile
		{
			get;
			set;
		}

		public ICloudFile File
		{
			get { return CloudFile; }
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

		/// <summary>
		/// Copies IsCreated, FileUri and ContentType and attaches the given stream;
		/// IsStreamUploaded and CloudFile are not carried over.
		/// </summary>
		public IUploadParameter CreateUploadParemeter(Stream fileStream)
		{
			return new GoogleDriveUploadParameter()
			{
				IsCreated = IsCreated,
				FileUri = FileUri,
				File = fileStream,
				ContentType = ContentType
			};
		}
	}
}
