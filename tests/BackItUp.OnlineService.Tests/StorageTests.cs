/*
 * Exercises the storage client against Stub.Server: each test signs in through the constructor,
 * makes a folder with a unique name under one of the service's roots, and drives asynchronous
 * calls to completion with Wait.ForCallback or Wait.ForEvent. Static helpers create folders, back
 * up bytes with an optional second upload step, read a listing page by page, and download either
 * to a file or to memory. Results are checked through the client and also directly in the server's
 * storage. GatedStream holds an upload after its first read, so a cancel arrives while the
 * transfer is still running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BackItUp.Network.Common;
using Xunit;

namespace BackItUp.OnlineService.Tests
{
    /// <summary>
    /// Browse, back up and restore on the library's own storage service, after sign-in and subscribe.
    /// </summary>
    public class StorageTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// service and sign-in.
        /// </summary>
        readonly ICloudService service = CloudServiceFactory.GetCloudService();

        public StorageTests()
        {
            // Stub.Server is shared by every test in the process, so a maintenance message left by
            // another test is cleared before signing in.
            Stub.Server.MaintenanceMessage = null;
            AccountTests.SignIn(service);
        }

        internal static ICloudFolder NewFolder(ICloudFolder parent, string name)
        {
            // A folder is created with IsDir true and no stream, and the result's File is cast to
            // ICloudFolder, which throws if the created item is not a folder.
            var args = Wait.ForCallback<CloudServiceWithDataEventArgs<ICreateResult>>(done =>
                parent.CreateChildAsync(new UploadFile { Name = name, IsDir = true, CreationTime = DateTime.UtcNow, ModificationTime = DateTime.UtcNow }, done));
            Assert.True(args.IsSucceeded);
            return (ICloudFolder)args.Data.File;
        }

        /// <summary>
        /// Creates a file in folder and sends its content as a caller does.
        /// </summary>
        internal static ICloudFile BackUp(ICloudFolder folder, string name, byte[] data)
        {
            // The content stream goes with the create request; the result's IsStreamUploaded tells
            // whether the server already took it or a separate upload is needed.
            var created = Wait.ForCallback<CloudServiceWithDataEventArgs<ICreateResult>>(done => folder.CreateChildAsync(new UploadFile
            {
                Name = name,
                Size = data.Length,
                OriginalStream = new MemoryStream(data),
                CreationTime = DateTime.UtcNow,
                ModificationTime = DateTime.UtcNow
            }, done));
            Assert.True(created.IsSucceeded);
            var file = created.Data.File;
            // When the content was not taken with the create, it is sent again from a fresh
            // MemoryStream over the same bytes.
            if (!created.Data.IsStreamUploaded)
            {
                int progress = 0;
                // Progress events may arrive on another thread, hence Interlocked; the later
                // assert requires at least one of them.
                file.FileUploadingProgress += (sender, e) => Interlocked.Increment(ref progress);
                // ForEvent attaches the FileUploaded handler before UploadFileAsync starts, so an
                // upload that finishes at once is not missed.
                var uploaded = Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => file.FileUploaded += h, h => file.FileUploaded -= h,
                    () => file.UploadFileAsync(created.Data.CreateUploadParemeter(new MemoryStream(data))));
                Assert.True(uploaded.IsSucceeded);
                Assert.True(progress > 0);
            }
            return file;
        }

        /// <summary>
        /// The names of a folder's children, read page by page until NextPagingEntry is null.
        /// </summary>
        internal static List<string> ReadAllPages(ICloudFolder folder, int pageSize, out int pages)
        {
            var names = new List<string>();
            pages = 0;
            // Paging starts at offset 0 and pages counts each fetched page; five children at two
            // per page give offsets 0, 2 and 4, so three pages.
            for (var paging = folder.PagingAdapter.First(pageSize, 0); paging != null; pages++)
            {
                var page = Wait.ForCallback<CloudServiceWithDataEventArgs<ChildrenParameters>>(done => folder.GetChildrenAsync(done, paging));
                names.AddRange(page.Data.Children.Select(child => child.Name));
                paging = page.Data.NextPagingEntry;
            }
            return names;
        }

        internal static byte[] RandomBytes(int count)
        {
            var data = new byte[count];
            // The generator is seeded with count, so a given size always yields the same bytes.
            new Random(count).NextBytes(data);
            return data;
        }

        /// <summary>
        /// A null path downloads into memory and reads file.File as a MemoryStream before Close;
        /// with a path, the file is closed first and then read from disk.
        /// </summary>
        internal static byte[] Download(ICloudFile file, string path)
        {
            int parts = 0;
            // The handler is kept in a variable so it can be detached after this download, since
            // the same file object is downloaded more than once.
            EventHandler<CloudServiceProgressEventArgs> onPart = (sender, e) => Interlocked.Increment(ref parts);
            file.FileDownloadingProgress += onPart;
            var args = Wait.ForEvent<CloudServiceEventArgs>(h => file.FileDownloaded += h, h => file.FileDownloaded -= h,
                () => file.DownloadFileAsync(path));
            file.FileDownloadingProgress -= onPart;
            Assert.True(args.IsSucceeded);
            Assert.True(parts > 0);
            byte[] data;
            if (path == null)
            {
                data = ((MemoryStream)file.File).ToArray();
                file.Close();
            }
            else
            {
                file.Close();
                data = System.IO.File.ReadAllBytes(path);
            }
            return data;
        }

        [Fact]
        public void BrowsePagesFindsAndGetsChildren()
        {
            var folder = NewFolder(service.BrowserRoot, "browse-" + Guid.NewGuid());
            // The names are given out of order, and one holds a space and an ampersand, so the
            // listing must come back sorted and keep that name intact.
            foreach (var name in new[] { "d", "b", "a b&c", "e", "c" })
            {
                NewFolder(folder, name);
            }

            int pages;
            var names = ReadAllPages(folder, 2, out pages);
            Assert.Equal(new[] { "a b&c", "b", "c", "d", "e" }, names);
            Assert.Equal(3, pages);

            var found = Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.FindChildAsync("a b&c", done)).Data;
            Assert.Equal("a b&c", found.Name);
            // A name that is not there still reports success, with null Data rather than a
            // failure.
            var missing = Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.FindChildAsync("none", done));
            Assert.True(missing.IsSucceeded);
            Assert.Null(missing.Data);
            Assert.Equal("a b&c", Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.GetChildAsync(found.CloudId, done)).Data.Name);
            Assert.Equal("a b&c", Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => folder.GetItemAsync(found.CloudId, done)).Data.Name);

            // The calls without a callback report through the folder's events instead, so each one
            // is awaited with ForEvent.
            Assert.Equal(2, Wait.ForEvent<CloudServiceWithDataEventArgs<ChildrenParameters>>(h => folder.ChildrenReady += h, h => folder.ChildrenReady -= h,
                () => folder.GetChildrenAsync(0, 2)).Data.Children.Count());
            Assert.Equal("b", Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => folder.ChildFound += h, h => folder.ChildFound -= h,
                () => folder.FindChildAsync("b")).Data.Name);
            Assert.Equal(found.CloudId, Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => folder.ChildGot += h, h => folder.ChildGot -= h,
                () => folder.GetChildAsync(found.CloudId)).Data.CloudId);
            Assert.Equal(found.CloudId, Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => folder.ItemGot += h, h => folder.ItemGot -= h,
                () => folder.GetItemAsync(found.CloudId)).Data.CloudId);
            Assert.Equal("f", Wait.ForEvent<CloudServiceWithDataEventArgs<ICreateResult>>(h => folder.ChildCreated += h, h => folder.ChildCreated -= h,
                () => folder.CreateChildAsync(new UploadFile { Name = "f", IsDir = true })).Data.File.Name);
        }

        [Fact]
        public void BackUpSendsTheBytesAndCancelStopsAnUpload()
        {
            var folder = NewFolder(service.BackupRoot, "backup-" + Guid.NewGuid());
            // 300 KiB of seeded random bytes; after the backup they are compared with the content
            // the server stored for the file's CloudId.
            var data = RandomBytes(300 * 1024);
            var file = BackUp(folder, "data.bin", data);
            var account = Stub.Server.Accounts[0];
            Assert.Equal(data, Stub.Server.Storage.DriveOf(account).Find(file.CloudId).Content);

            // This file is created without a stream, so all its content has to go through
            // UploadFileAsync and the gated stream.
            var created = Wait.ForCallback<CloudServiceWithDataEventArgs<ICreateResult>>(done =>
                folder.CreateChildAsync(new UploadFile { Name = "big.bin", Size = data.Length, CreationTime = DateTime.UtcNow, ModificationTime = DateTime.UtcNow }, done));
            var big = created.Data.File;
            var progressed = new ManualResetEventSlim();
            big.FileUploadingProgress += (sender, e) => progressed.Set();
            var stream = new GatedStream(data);
            var cancelled = Wait.ForEvent<CloudServiceWithDataEventArgs<ICloudFile>>(h => big.FileUploaded += h, h => big.FileUploaded -= h, () =>
            {
                var context = big.UploadFileAsync(created.Data.CreateUploadParemeter(stream));
                // Waiting for progress makes sure the upload has started before the cancel, and
                // the gate is set only after cancelling, so the blocked read resumes with the
                // cancel already requested and FileUploaded can be raised.
                Assert.True(progressed.Wait(TimeSpan.FromSeconds(30)));
                big.CancelUploadFile(context);
                stream.Gate.Set();
            });
            Assert.True(cancelled.IsCancelled);
            Assert.False(cancelled.IsSucceeded);
            // After the cancel the server must hold no content for the file.
            Assert.Empty(Stub.Server.Storage.DriveOf(account).Find(big.CloudId).Content);
        }

        [Fact]
        public void RestoreWritesTheSameBytesAndLeavesNoFileOnFailure()
        {
            var folder = NewFolder(service.RestoreRoot, "restore-" + Guid.NewGuid());
            var data = RandomBytes(200 * 1024);
            var file = BackUp(folder, "data.bin", data);
            // A unique file name in the temp folder, reused by every download below.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            Assert.Equal(data, Download(file, path));
            Assert.Equal(data, Download(file, null));
            // CreateFile4Restore builds a file from DownloadUrl alone, so restore works without a
            // file object from a listing.
            Assert.Equal(data, Download(folder.CreateFile4Restore(file.DownloadUrl), path));

            // Swapping the CloudId in the URL for "missing" points at no file; after the failed
            // download no file may remain at path.
            var missing = folder.CreateFile4Restore(file.DownloadUrl.Replace(file.CloudId, "missing"));
            var failed = Wait.ForEvent<CloudServiceEventArgs>(h => missing.FileDownloaded += h, h => missing.FileDownloaded -= h,
                () => missing.DownloadFileAsync(path));
            Assert.False(failed.IsSucceeded);
            Assert.False(System.IO.File.Exists(path));
        }

        [Fact]
        public void ListingSendsOffsetCountHiddenAndFilter()
        {
            var folder = NewFolder(service.BrowserRoot, "list-" + Guid.NewGuid());
            foreach (var name in new[] { ".hidden", "a", "b" })
            {
                NewFolder(folder, name);
            }
            // Offset 1, count 1, sorted by name with true: TotalCount 3 shows ".hidden" is
            // counted, and the sort order ".hidden", "a", "b" puts "a" at offset 1.
            var page = Wait.ForCallback<CloudServiceWithDataEventArgs<ChildrenParameters>>(done => folder.GetChildrenAsync(done, 1, 1, SortBy.Name_Asce, true)).Data;
            Assert.Equal("a", page.Children.Single().Name);
            Assert.Equal(3, page.TotalCount);

            // With false and a filter for name "b", one child matches and fits in the page, so
            // there is no next page.
            page = Wait.ForCallback<CloudServiceWithDataEventArgs<ChildrenParameters>>(done => folder.GetChildrenAsync(done, 0, 10, SortBy.Name_Asce, false, "name=\"b\"")).Data;
            Assert.Equal("b", page.Children.Single().Name);
            Assert.Null(page.NextPagingEntry);
        }

        [Fact]
        public void FindingUnderTheRootSearchesEveryFolder()
        {
            var name = "deep-" + Guid.NewGuid();
            NewFolder(NewFolder(service.BrowserRoot, "outer-" + Guid.NewGuid()), name);
            // The folder sits two levels below BrowserRoot, so the find has to look inside
            // subfolders and not just direct children.
            var found = Wait.ForCallback<CloudServiceWithDataEventArgs<ICloudFile>>(done => service.BrowserRoot.FindChildAsync(name, done));
            Assert.Equal(name, found.Data.Name);
        }

        [Fact]
        public void PagingGoesOnFromWhereTheServerPageStarted()
        {
            // Checks the adapter without the server: Next continues from ResultOffset plus
            // ResultCount, 5 + 10 = 15, not from the requested offset 0, and returns null once
            // that reaches ResultTotal, as 15 does with a total of 15.
            var adapter = new EllemexStoragePagingAdapter();
            var entry = (EllemexStoragePagingEntry)adapter.First(10, 0);
            entry.ResultOffset = 5;
            entry.ResultCount = 10;
            entry.ResultTotal = 30;
            Assert.Equal(15, ((EllemexStoragePagingEntry)adapter.Next(entry)).Offset);
            entry.ResultTotal = 15;
            Assert.Null(adapter.Next(entry));
        }
    }

    /// <summary>
    /// Gives its first read at once and waits at the next one until Gate is set.
    /// </summary>
    class GatedStream : MemoryStream
    {
        /// <summary>
        /// Only the first Read passes without waiting.
        /// </summary>
        bool first = true;

        public GatedStream(byte[] data) : base(data)
        {
        }

        public ManualResetEventSlim Gate { get; } = new ManualResetEventSlim();

        /// <summary>
        /// Each read after the first blocks on Gate; the wait's result is ignored, so after 30
        /// seconds the read goes on even if Gate was never set.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!first)
            {
                Gate.Wait(TimeSpan.FromSeconds(30));
            }
            first = false;
            return base.Read(buffer, offset, count);
        }
    }
}
