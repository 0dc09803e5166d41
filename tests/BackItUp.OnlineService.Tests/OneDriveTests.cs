/*
 * Runs the shared drive tests against OneDrive and adds tests of its upload session. A file bigger
 * than one chunk is uploaded in pieces while progress is reported. A second upload is then
 * cancelled from its own progress handler, and the server must drop that session. Two more tests
 * build requests directly, without the server. They check the Content-Range of a chunk and the
 * quoting of a search term in the address.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;
using BackItUp.Network.Requesting.OneDrive;
using Xunit;

namespace BackItUp.OnlineService.Tests
{
    public class OneDriveTests : DriveJobTests
    {
        /// <summary>
        /// More than one chunk of an upload session.
        /// </summary>
        const int LargeSize = 32768000 + 100000;

        protected override CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.OneDrive; }
        }

        protected override byte[] Stored(string cloudId)
        {
            return Stub.Server.OneDrive.DriveOf(Stub.Server.Accounts[0]).Find(cloudId).Content;
        }

        [Fact]
        public void ALargeFileGoesUpInChunksAndCancelEndsTheSession()
        {
            var folder = StorageTests.NewFolder(Connect().BackupRoot, "large-" + Guid.NewGuid());
            var data = StorageTests.RandomBytes(LargeSize);
            long lastProgress = 0;
            // The name carries a quote, which must arrive unchanged through the session.
            var created = Create(folder, "it's large.bin", data);
            created.File.FileUploadingProgress += (sender, e) => lastProgress = e.Progress;
            var uploaded = Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => created.File.FileUploaded += h, h => created.File.FileUploaded -= h,
                () => created.File.UploadFileAsync(created.CreateUploadParemeter(new MemoryStream(data))));
            Assert.True(uploaded.IsSucceeded);
            // The last progress report equals the full size, so progress counts bytes across all
            // chunks.
            Assert.Equal(LargeSize, lastProgress);
            Assert.Equal("it's large.bin", created.File.Name);
            Assert.True(data.SequenceEqual(Stored(created.File.CloudId)));

            created = Create(folder, "cancelled.bin", data);
            // Creating the child opens a session on the server. Single also shows that the first
            // upload's session is gone.
            var sessionKey = Stub.Server.OneDrive.Sessions.Keys.Single();
            object context = null;
            var published = new ManualResetEventSlim();
            int cancels = 0;
            created.File.FileUploadingProgress += (sender, e) =>
            {
                // The context is known only after UploadFileAsync returns, but progress can fire
                // earlier. The handler therefore waits on published, and Interlocked lets only the
                // first report call CancelUploadFile.
                if (published.Wait(TimeSpan.FromSeconds(30)) && Interlocked.Increment(ref cancels) == 1)
                {
                    created.File.CancelUploadFile(context);
                }
            };
            var cancelled = Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => created.File.FileUploaded += h, h => created.File.FileUploaded -= h, () =>
            {
                context = created.File.UploadFileAsync(created.CreateUploadParemeter(new MemoryStream(data)));
                // Set only once context has been assigned.
                published.Set();
            });
            // A cancel comes back through FileUploaded as IsCancelled, not as a failure.
            Assert.True(cancelled.IsCancelled);
            // Polls for up to 30 s until the session is removed. Sessions is read under the
            // server's Locker, because request handlers change it under that lock.
            Assert.True(SpinWait.SpinUntil(() => { lock (Stub.Server.Locker) { return !Stub.Server.OneDrive.Sessions.ContainsKey(sessionKey); } }, TimeSpan.FromSeconds(30)));
        }

        static ICreateResult Create(ICloudFolder folder, string name, byte[] data)
        {
            var created = Wait.ForCallback<CloudServiceWithDataEventArgs<ICreateResult>>(done => folder.CreateChildAsync(new UploadFile
            {
                Name = name, Size = data.Length, OriginalStream = new MemoryStream(data), CreationTime = DateTime.UtcNow, ModificationTime = DateTime.UtcNow
            }, done));
            Assert.True(created.IsSucceeded);
            // Creation only prepares the upload; the bytes go up later in UploadFileAsync.
            Assert.False(created.Data.IsStreamUploaded);
            return created.Data;
        }

        [Fact]
        public void AChunkCoversTheExpectedRangeUpToWhatIsLeft()
        {
            // An open range such as "1000-" has End -1, while a closed range keeps its end.
            Assert.Equal(-1, RangeHelper.ParseFromRegex("1000-").End);
            Assert.Equal(999, RangeHelper.ParseFromRegex("0-999").End);

            // A 10-byte stream at position 4 with range "4-" gives a chunk of bytes 4 to 9: 10 - 4
            // = 6 bytes out of 10 in total.
            var stream = new MemoryStream(new byte[10]) { Position = 4 };
            var request = new UploadLargeFileRequest(new OneDriveStatus(), "https://upload.example/session", null, "4-", stream);
            request.Encode();
            Assert.Equal(6, request.StreamLength);
            Assert.Contains(request.HttpRequest.Headers, header => header.Key == "Content-Range" && header.Value == "bytes 4-9/10");
            // A chunk goes to the session address without an Authorization header.
            Assert.DoesNotContain(request.HttpRequest.Headers, header => header.Key == "Authorization");

            // StreamLength follows the range start, not the stream's position: at position 0 it is
            // still 10 - 4 = 6.
            stream.Position = 0;
            request = new UploadLargeFileRequest(new OneDriveStatus(), "https://upload.example/session", null, "4-", stream);
            Assert.Equal(6, request.StreamLength);
            stream.Position = 4;
            // A numeric start of 4 gives the same 6-byte chunk and the same header as the text
            // "4-".
            request = new UploadLargeFileRequest(new OneDriveStatus(), "https://upload.example/session", null, 4, stream);
            request.Encode();
            Assert.Equal(6, request.RequestStreams.Length);
            Assert.Contains(request.HttpRequest.Headers, header => header.Key == "Content-Range" && header.Value == "bytes 4-9/10");
        }

        [Fact]
        public void SearchTextIsQuotedAndEscapedInTheAddress()
        {
            // Inside the quotes the apostrophe is doubled. The address then encodes each
            // apostrophe as %27, the space as %20 and the ampersand as %26.
            Assert.EndsWith("/v1.0/me/drive/root/search(q='it%27%27s%20a%26b')", new SearchItemsRequest(new OneDriveStatus(), "it's a&b").Uri);
        }
    }
}
