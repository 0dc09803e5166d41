/*
 * Holds the tests that every drive provider shares. Each subclass names its provider and reads
 * back the bytes that the stub server stores, and xUnit runs the inherited facts once per
 * subclass. Connect creates a service on a new temp folder, passes it the stub's authorization
 * code as token, and subscribes. Subscribing is where the drive's token endpoint must accept that
 * code. The shared tests then browse with paging, find and get children, back up and restore
 * bytes, and reconnect from saved settings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BackItUp.OnlineService.Tests
{
    /// <summary>
    /// The jobs of a cloud drive, through CreateCloudService against the stand-in; each drive's test
    /// class supplies the provider and what its stand-in holds.
    /// </summary>
    public abstract class DriveJobTests
    {
        protected abstract CloudStorageProvider Provider { get; }

        /// <summary>
        /// The content that the stand-in holds for a file.
        /// </summary>
        protected abstract byte[] Stored(string cloudId);

        /// <summary>
        /// A new empty folder for each service, so that no saved settings are loaded.
        /// </summary>
        protected static string NewFolderPath()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        protected ICloudService Connect()
        {
            var service = CloudServiceFactory.CreateCloudService(NewFolderPath(), Provider);
            // The token endpoint accepts this code only while it is in Stub.Server.Codes;
            // ReconnectUsesTheSavedRefreshToken takes it out for a while.
            service.SetToken(Stub.Code);
            AccountTests.Subscribe(service);
            return service;
        }

        [Fact]
        public void ConnectFillsUserAndSpaceAndAWrongCodeFails()
        {
            var service = Connect();
            Assert.True(service.IsAuthorized);
            Assert.Equal(Stub.Email, service.UserService.User.Email);
            Assert.Equal(CloudStub.AccountService.Capacity, service.UserService.Subscription.TotalSpace);
            Assert.False(service.UserService.Subscription.IsPaidVersion);

            // A code the server does not know is refused, so the subscription fails and the
            // service stays unauthorized.
            service = CloudServiceFactory.CreateCloudService(NewFolderPath(), Provider);
            service.SetToken("wrong");
            Assert.False(AccountTests.Subscribe(service).IsSucceeded);
            Assert.False(service.IsAuthorized);
        }

        [Fact]
        public void ReconnectUsesTheSavedRefreshToken()
        {
            ((ICloudConfiguration)Connect()).SaveData();
            // SaveData wrote under LocalApplicationData\BackItUp\<provider name>\<email>, and the
            // reconnect loads from there.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BackItUp", Provider.ToString(), Stub.Email);
            // With the code gone from Codes, only the saved refresh token can sign in, so a
            // successful subscribe proves that it was used.
            Stub.Server.Codes.Remove(Stub.Code);
            try
            {
                var service = CloudServiceFactory.CreateCloudService(folder, Provider);
                Assert.True(AccountTests.Subscribe(service).IsSucceeded);
                Assert.Equal(Stub.Email, service.UserService.User.Email);
            }
            finally
            {
                // Put back in finally, because the server and its Codes are shared with every
                // other test.
                Stub.Server.Codes[Stub.Code] = Stub.Server.Accounts[0];
            }
        }

        [Fact]
        public void BrowsePagesFindsAndGetsItems()
        {
            var service = Connect();
            var folder = StorageTests.NewFolder(service.BrowserRoot, "browse-" + Guid.NewGuid());
            // Created out of alphabetical order, so the result is not already sorted.
            foreach (var name in new[] { "d", "b", "a", "e", "c" })
            {
                StorageTests.NewFolder(folder, name);
            }

            int pages;
            // Uses a page size of 2. Five children give pages of 2, 2 and 1, so three pages. Only
            // the set of names is asserted, not their order.
            var names = StorageTests.ReadAllPages(folder, 2, out pages);
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, names.OrderBy(name => name));
            Assert.Equal(3, pages);

            var found = Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.FindChildAsync("c", done)).Data;
            Assert.Equal("c", found.Name);
            // A missing child is a success with null data, not an error.
            var missing = Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.FindChildAsync("none", done));
            Assert.True(missing.IsSucceeded);
            Assert.Null(missing.Data);
            // GetItemAsync looks the item up again by the cloud id that FindChildAsync returned.
            Assert.Equal("c", Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.GetItemAsync(found.CloudId, done)).Data.Name);
        }

        [Fact]
        public void BackUpStoresTheBytes()
        {
            var folder = StorageTests.NewFolder(Connect().BackupRoot, "backup-" + Guid.NewGuid());
            var data = StorageTests.RandomBytes(300 * 1024);
            var file = StorageTests.BackUp(folder, "data.bin", data);
            // Compares against what the server stores, not against a download through the library.
            Assert.Equal(data, Stored(file.CloudId));
        }

        [Fact]
        public void RestoreWritesTheSameBytes()
        {
            var folder = StorageTests.NewFolder(Connect().RestoreRoot, "restore-" + Guid.NewGuid());
            var data = StorageTests.RandomBytes(200 * 1024);
            var file = StorageTests.BackUp(folder, "data.bin", data);
            // This one round-trips through the library: upload, then download to a new temp path,
            // compared with the original bytes.
            Assert.Equal(data, StorageTests.Download(file, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
        }
    }

    /// <summary>
    /// Google Drive's run of the shared tests, plus query escaping and the handling of a refused
    /// refresh token.
    /// </summary>
    public class GoogleDriveTests : DriveJobTests
    {
        protected override CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.GoogleDrive; }
        }

        protected override byte[] Stored(string cloudId)
        {
            return Stub.Server.Google.DriveOf(Stub.Server.Accounts[0]).Find(cloudId).Content;
        }

        [Fact]
        public void FindingEscapesQuotesAndBackslashesInTheQuery()
        {
            var folder = StorageTests.NewFolder(Connect().BrowserRoot, "query-" + Guid.NewGuid());
            // The name holds both a single quote and a backslash, so it is found only if the
            // library escapes both in the query it builds.
            StorageTests.NewFolder(folder, @"it's a \ name");
            var found = Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.FindChildAsync(@"it's a \ name", done));
            Assert.Equal(@"it's a \ name", found.Data.Name);
        }

        [Fact]
        public void ARefusedRefreshTokenIsDropped()
        {
            var service = CloudServiceFactory.CreateCloudService(NewFolderPath(), Provider);
            service.SetToken(Stub.Code);
            // A refresh token the server does not know is planted next to a valid code.
            service.UserService.Properties.SetProperty("RefreshToken", "stale");
            var args = AccountTests.Subscribe(service);
            // The first subscribe fails as NotAuthorize and drops the refresh token, after which a
            // second subscribe with the code succeeds.
            Assert.Equal(OnlineServiceErrors.NotAuthorize, args.Exception.ErrorCode);
            Assert.Null(service.UserService.Properties.LoadProperty("RefreshToken"));
            Assert.True(AccountTests.Subscribe(service).IsSucceeded);
        }
    }
}
