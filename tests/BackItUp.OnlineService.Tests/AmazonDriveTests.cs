/*
 * Runs the shared drive tests against Amazon Drive and adds one test of content replacement. A
 * child is created with no bytes yet and then receives two uploads in turn. After each upload, the
 * content held on the stub server must equal the bytes just sent.
 */
using System;
using System.IO;
using Xunit;

namespace BackItUp.OnlineService.Tests
{
    public class AmazonDriveTests : DriveJobTests
    {
        protected override CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.AmazonDrive; }
        }

        protected override byte[] Stored(string cloudId)
        {
            // Reads the content straight from the first account's drive on the stub server, looked
            // up by cloud id.
            return Stub.Server.Amazon.DriveOf(Stub.Server.Accounts[0]).Find(cloudId).Content;
        }

        [Fact]
        public void AStoredFileGetsItsContentReplaced()
        {
            var folder = StorageTests.NewFolder(Connect().BackupRoot, "replace-" + Guid.NewGuid());
            var created = Wait.ForCallback<CloudServiceWithDataEventArgs<ICreateResult>>(done => folder.CreateChildAsync(new UploadFile { Name = "data.bin", Size = 3 }, done)).Data;
            // Neither creating the child nor building an upload parameter counts as created; only
            // a finished upload sets IsCreated.
            Assert.False(created.IsCreated);
            Assert.False(created.CreateUploadParemeter(new MemoryStream()).IsCreated);

            foreach (var data in new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5, 6, 7 } })
            {
                var uploaded = Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => created.File.FileUploaded += h, h => created.File.FileUploaded -= h,
                    () => created.File.UploadFileAsync(created.CreateUploadParemeter(new MemoryStream(data))));
                Assert.True(uploaded.IsSucceeded);
                Assert.True(created.IsCreated);
                // The second, longer upload replaces the first rather than appending to it, so the
                // stored bytes equal the 4-byte array.
                Assert.Equal(data, Stored(created.File.CloudId));
            }
        }
    }
}
