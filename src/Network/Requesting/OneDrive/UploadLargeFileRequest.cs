/*
 * Uploads one chunk of a file to an upload session. Each request reads up to MAXBYTES from the
 * source stream into a buffer, wraps the bytes read in a MemoryStream as the PUT body, and adds
 * Content-Length and Content-Range headers after removing the Authorization header. The response
 * receives that MemoryStream and closes it on Dispose. Decode reads the JSON reply as an
 * UploadSession when it has expirationDateTime and as a DriveItem when it has id. The second
 * constructor takes a range string and seeks the source stream to its start.
 */
using BackItUp.Network.Common;
using System;
using System.Collections.Generic;
using System.IO;

using BackItUp.Network.Http;
using BackItUp.OnlineService.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackItUp.Network.Requesting.OneDrive
{
	public class UploadSession
	{
		[JsonProperty("expirationDateTime")]
		public DateTimeOffset ExpirationDateTime { get; set; }

		[JsonProperty("nextExpectedRanges")]
		public IList<string> NextExpectedRanges { get; set; }

		[JsonProperty("uploadUrl")]
		public string UploadUrl { get; set; }

	}
	public class UploadResult
	{
		public UploadSession UploadSession { get; set; }
		public DriveItem DriveItem { get; set; }
	}

	//https://docs.microsoft.com/en-us/onedrive/developer/rest-api/concepts/upload#upload-bytes-to-the-upload-session
	internal class UploadLargeFileRequest : OneDriveRequest
	{
		/// <summary>
		/// 32 * 1000 * 1024 is 32,768,000 bytes at most per chunk.
		/// </summary>
		private static int MAXBYTES = 32 * 1000 * 1024;
		const string HEADER_SUPPORT_SEEKSTREAM = "no";		//set "yes" when has the seek capability

		MemoryStream memoryStream;

		public UploadLargeFileRequest(OneDriveStatus oneDriveStatus, string uploadUri, string contentType, int start, Stream stream, RequestPriority priority = RequestPriority.Normal) : base(oneDriveStatus, priority, "put", contentType)
		{
			Uri = uploadUri;
			byte[] buffer = new byte[MAXBYTES];
			// A single Read can return fewer bytes than remain, so StreamLength holds the count
			// actually read and both the body and the range cover only those bytes.
			StreamLength = stream.Read(buffer, 0, MAXBYTES);

			memoryStream = new MemoryStream(buffer, 0, (int)StreamLength);

			RequestStreams = new StreamCollection(memoryStream);

			// With a negative start, no range headers are added and the Authorization header is
			// kept.
			if (start >= 0)
			{
				// For example, start 1,000 with 1,000 bytes read covers bytes 1,000 to 1,999 of
				// stream.Length.
				ContentRangeHelper contentRange = new ContentRangeHelper(new RangeHelper(start, start + StreamLength - 1), stream.Length);
				RemoveAuthorizationHeader();        //can't with the authorization header, or will meet error: the HTTP header contains another invalid header.
				requestHeaders.Add(new KeyValuePair<string, string>(OneDriveConst.RequestHeaderContentLength, StreamLength.ToString()));
				requestHeaders.Add(new KeyValuePair<string, string>(OneDriveConst.RequestHeaderContentRange, contentRange.ToString()));
			}
		}

		public UploadLargeFileRequest(OneDriveStatus oneDriveStatus, string uploadUri, string contentType, string range, Stream stream, RequestPriority priority = RequestPriority.Normal) : base(oneDriveStatus, priority, "put", contentType)
		{
			Uri = uploadUri;
			// Only Start is taken from the parsed range, because End is recomputed from the bytes
			// actually read.
			RangeHelper rangeHelper = RangeHelper.ParseFromRegex(range);
			if (rangeHelper.Start >= 0)
			{
				byte[] buffer = new byte[MAXBYTES];
				// Seeks only when the position differs. For example, a start of 65,536 with the
				// position at 0 moves the position to 65,536.
				if(stream.Position != rangeHelper.Start)
				{
					stream.Position = rangeHelper.Start;    //the stream must support seeking
				}

				StreamLength = stream.Read(buffer, 0, MAXBYTES);   

				// For example, a start of 32,768,000 with 10 bytes read gives an End of
				// 32,768,009.
				rangeHelper.End = rangeHelper.Start + StreamLength - 1;

				memoryStream = new MemoryStream(buffer, 0, (int)StreamLength);
				RequestStreams = new StreamCollection(memoryStream);

				ContentRangeHelper contentRange = new ContentRangeHelper(rangeHelper, stream.Length);
				RemoveAuthorizationHeader();        //can't with the authorization header, or will meet error: the HTTP header contains another invalid header.
				requestHeaders.Add(new KeyValuePair<string, string>(OneDriveConst.RequestHeaderContentLength, StreamLength.ToString()));
				requestHeaders.Add(new KeyValuePair<string, string>(OneDriveConst.RequestHeaderContentRange, contentRange.ToString()));
				// Only this constructor sends the seek-stream header, and it sends the value "no".
				requestHeaders.Add(new KeyValuePair<string, string>(OneDriveConst.RequestHeaderCustomSupportSeekStream, HEADER_SUPPORT_SEEKSTREAM));
			}
		}

		internal override void CreateResponse()
		{
			// Hands the chunk's stream to the response, which from then on is the one that closes
			// it.
			Response = new UploadLargeFileResponse(memoryStream);
		}

	}
	internal class UploadLargeFileResponse : OneDriveResponse, IDisposable
	{
		public UploadResult UploadResult { get; private set; }
		MemoryStream memoryStream;
		bool _disposed;

		public UploadLargeFileResponse(MemoryStream memoryStream)
		{
			this.memoryStream = memoryStream;
		}

		~UploadLargeFileResponse()
		{
			Dispose(false);
		}

		internal override void Decode()
		{
			base.Decode();

			if (IsSucceeded)
			{
				var jSonResponse = HttpResponse as JSonResponse;

				if (jSonResponse != null && jSonResponse.Object != null)
				{
					// UploadResult is created whenever the reply is JSON, even if neither member
					// ends up set.
					UploadResult = new UploadResult();
					try
					{
						JToken jtoken = jSonResponse.Object.GetValue("expirationDateTime");
						if (jtoken != null)
						{
							UploadResult.UploadSession = jSonResponse.Object.ToObject<UploadSession>();
						}

						jtoken = jSonResponse.Object.GetValue("id");
						if (jtoken != null)
						{
							UploadResult.DriveItem = jSonResponse.Object.ToObject<DriveItem>();
						}

					}
                    catch(Exception ex)
                    {
						// A conversion failure is only logged at debug level, so any member set
						// before the failure is kept.
						NLogger.LogHelper.OnlineLogger.DebugFormat("Converter response exception, message:{0}, response body:{1}", ex.Message, jSonResponse.ToString());
                    }

					
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The stream is closed only on the Dispose path and not from the finalizer, and _disposed
		/// makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				if (memoryStream != null)
				{
					memoryStream.Close();
					memoryStream = null;
				}
			}

			_disposed = true;
		}
	}

}
