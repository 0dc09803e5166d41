/*
 * Adapts Google Drive to the contract that DriveAdapter defines. Each request carries the shared
 * GoogleDriveStatus and goes through the base class's queue helpers, and replied File items are
 * mapped to CloudFile or CloudFolder. Searches are written in the drive's query language, with
 * quoted values escaped by EscapeQueryValue. Creating a file takes two calls: CreateChildAsync
 * opens a resumable upload and returns its Location together with a locally built file, and
 * UploadFileAsync sends the content there and returns the file the server stored. Paging state
 * lives in the caller's GoogleDrivePagingEntry, which GetChildrenAsync updates after each
 * successful page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.Network.Requesting.GoogleDrive;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// Google Drive through its v2 REST API. The user connects with the authorization code that
    /// Google gave them; files are created by a resumable upload whose content the caller sends.
    /// </summary>
    internal class GoogleDriveAdapter : DriveAdapter
    {
        /// <summary>
        /// Hands the Google status and paging adapter to the base class; the Status property's cast
        /// relies on the status passed here.
        /// </summary>
        public GoogleDriveAdapter(RequestQueue reqQueue)
            : base(reqQueue, new GoogleDriveStatus(), new GoogleDrivePagingAdapter())
        {
        }

        private GoogleDriveStatus Status
        {
            get { return (GoogleDriveStatus)driveStatus; }
        }

        public override CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.GoogleDrive; }
        }

        public override string RootId
        {
            // The root is addressed by a fixed id, so RootId is known before any request is sent.
            get { return GoogleConst.rootId; }
        }

        /// <summary>
        /// A query value in quotes: backslashes and single quotes are escaped with a backslash.
        /// </summary>
        public static string EscapeQueryValue(string value)
        {
            // Backslashes are doubled first, because escaping quotes first would let the second
            // Replace double the backslash it just added. Example: O'Brien gives O\'Brien, and
            // a\'b gives a\\\'b. A null value throws NullReferenceException.
            return value.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        public override void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            var request = new GetTokenRequest(Status, new GetTokenEntry { Code = code, ClientId = CloudClientKeys.ClientId, ClientSecret = CloudClientKeys.ClientSecret });
            // Exchanges an authorization code; null is passed as the fallback, so the stored
            // refresh token is only the one the reply carries.
            QueueToken(request, () => ((GetTokenResponse)request.Response).Token, null, callback);
        }

        public override void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // Refreshing uses its own request type, and the refresh token passed in is kept
            // whenever the reply carries none.
            var request = new RefreshTokenRequest(Status, new RefreshTokenEntry { RefreshToken = refreshToken, ClientId = CloudClientKeys.ClientId, ClientSecret = CloudClientKeys.ClientSecret });
            QueueToken(request, () => ((GetTokenResponse)request.Response).Token, refreshToken, callback);
        }

        public override void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback)
        {
            // Each call sends its own about request; user info and quota use the same request type
            // but never share a reply.
            var request = new AboutRequest(Status);
            Queue(request, e =>
            {
                var about = ((AboutResponse)request.Response).About;
                // A reply without an about object or without a user gives null data.
                var user = about == null || about.User == null ? null : new StorageUser { Displayname = about.User.DisplayName, Email = about.User.EmailAddress };
                callback?.Invoke(GetCloudEventArgs<IStorageUser>(request.Response, e, user, "Get user info failed"));
            });
        }

        public override void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback)
        {
            var request = new AboutRequest(Status);
            Queue(request, e =>
            {
                var about = ((AboutResponse)request.Response).About;
                // Total and used bytes are taken from the reply as given, with nothing derived.
                var subscription = about == null ? null : new DriveSubscription { TotalSpace = about.QuotaBytesTotal, UsedSpace = about.QuotaBytesUsed };
                callback?.Invoke(GetCloudEventArgs<IStorageSubscription>(request.Response, e, subscription, "Get subscription failed"));
            });
        }

        public override void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority)
        {
            // The root is read like any file by its fixed id.
            var request = new GetFileRequest(Status, RootId, priority);
            Queue(request, e =>
            {
                // A reply that is missing, or that is not a folder, gives null through the
                // as-cast.
                var root = ToCloudFile(((GeneralFileResponse)request.Response).File) as CloudFolder;
                if (root != null)
                {
                    root.IsRoot = true;
                }
                callback?.Invoke(GetCloudEventArgs<ICloudFolder>(request.Response, e, root, "Get root failed"));
            });
        }

        /// <summary>
        /// One page of the folder's children; the next page comes from the reply's nextLink and
        /// nextPageToken.
        /// </summary>
        public override void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority)
        {
            var pagingEntry = paging as GoogleDrivePagingEntry;
            DiagnoseHelper.CheckArgument(pagingEntry, "paging is null");
            // Later pages follow the stored next link with its token; the first page queries the
            // folder's children with MaxCount. Example: folder id x'y gives the query 'x\'y' in
            // parents.
            var request = pagingEntry.PageUri != null
                ? new SearchItemsRequest(Status, pagingEntry.PageUri, pagingEntry.PageToken, priority)
                : new SearchItemsRequest(Status, string.Format("'{0}' in parents", EscapeQueryValue(folderId)), pagingEntry.MaxCount, priority);
            Queue(request, e =>
            {
                ChildrenParameters children = null;
                var list = ((ListChildrenResponse)request.Response).FileList;
                // The entry changes only on success, so after a failed or cancelled page the same
                // entry asks for the same page again.
                if (e.State == ReadyState.Success && list != null)
                {
                    pagingEntry.ItemId = folderId;
                    // Both next values are stored before ToChildren runs, because ToChildren
                    // derives the next entry from this updated entry.
                    pagingEntry.PageUri = list.NextLink;
                    pagingEntry.PageToken = list.NextPageToken;
                    // Missing Items are read as an empty page, so a successful reply always gives
                    // a non-null list of children.
                    children = ToChildren((list.Items ?? new Network.Requesting.GoogleDrive.File[0]).Select(ToCloudFile).ToList<ICloudFile>(), pagingEntry);
                }
                callback?.Invoke(GetCloudEventArgs(request.Response, e, children, "Get children failed"));
            });
        }

        /// <summary>
        /// The first child of parentId with that title; null data when there is none.
        /// </summary>
        public override void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // Example: the name a'b under parent p gives title = 'a\'b' and 'p' in parents; the
            // search asks for a single result.
            var query = string.Format("title = '{0}' and '{1}' in parents", EscapeQueryValue(name), EscapeQueryValue(parentId));
            var request = new SearchItemsRequest(Status, query, 1, priority);
            Queue(request, e =>
            {
                var list = ((ListChildrenResponse)request.Response).FileList;
                // No match, or a reply without items, gives null data.
                var file = list == null || list.Items == null ? null : ToCloudFile(list.Items.FirstOrDefault());
                callback?.Invoke(GetCloudEventArgs<ICloudFile>(request.Response, e, file, "Find file failed"));
            });
        }

        public override void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            var request = new GetFileRequest(Status, cloudId, priority);
            Queue(request, e => callback?.Invoke(GetCloudEventArgs<ICloudFile>(request.Response, e,
                ToCloudFile(((GeneralFileResponse)request.Response).File), "Get file failed")));
        }

        /// <summary>
        /// A folder is created at once. A file gets a resumable upload: the result carries its
        /// address, and the caller sends the content through the result's file.
        /// </summary>
        public override void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority)
        {
            if (file.IsDir)
            {
                // Folders are created in one request by name under parentId.
                var folderRequest = new CreateFolderRequest(Status, file.Name, parentId, priority);
                Queue(folderRequest, e =>
                {
                    var folder = ToCloudFile(((GeneralFileResponse)folderRequest.Response).File);
                    // IsStreamUploaded is set because no content follows for a folder; a reply
                    // without a file gives a null result.
                    var result = folder == null ? null : new GoogleDriveCreateResult { IsCreated = true, IsStreamUploaded = true, CloudFile = folder };
                    callback?.Invoke(GetCloudEventArgs<ICreateResult>(folderRequest.Response, e, result, "Create folder failed"));
                });
                return;
            }
            // The MIME type is looked up from the file name's extension.
            var contentType = MimeMapping.GetMimeMapping(file.Name);
            // The insert request carries the name, parent, modification time in UTC, type and
            // size, but no content.
            var request = new InsertFileRequest(Status, file.Name, parentId, file.ModificationTime.ToUniversalTime(), contentType, file.Size, priority);
            Queue(request, e =>
            {
                GoogleDriveCreateResult result = null;
                // Only a succeeded insert yields a result, so a failure reaches the callback with
                // null data.
                if (request.Response.IsSucceeded)
                {
                    // The file is built from the local upload file's values, not from the reply,
                    // so no CloudId is set here; the original stream is carried for sending the
                    // content.
                    var cloudFile = new CloudFile(this)
                    {
                        Name = file.Name,
                        Title = file.Name,
                        ParentId = parentId,
                        MimeType = contentType,
                        Size = file.Size,
                        CreationTime = file.CreationTime,
                        ModificationTime = file.ModificationTime,
                        File = file.OriginalStream
                    };
                    // The Location from the insert reply, the resumable upload's address, is
                    // carried as FileUri together with the content type.
                    result = new GoogleDriveCreateResult { FileUri = ((InsertFileResponse)request.Response).Location, ContentType = contentType, CloudFile = cloudFile };
                }
                callback?.Invoke(GetCloudEventArgs<ICreateResult>(request.Response, e, result, "Create file failed"));
            });
        }

        /// <summary>
        /// Sends the content to the resumable upload's address and hands back the stored file.
        /// </summary>
        public override object UploadFileAsync(IUploadParameter uploadParameter,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback,
            RequestPriority priority)
        {
            var param = uploadParameter as GoogleDriveUploadParameter;
            DiagnoseHelper.CheckArgument(param, "uploadParameter");
            // The content goes to the address in FileUri with the given content type.
            var request = new UploadFileRequest(Status, param.FileUri, param.ContentType, 0, param.File, priority);
            // The stored file, with its server id, is read from the final reply only on success.
            return QueueUpload(request, () => ToCloudFile(((GeneralFileResponse)request.Response).File), fileUploadedCallback, fileUploadingProgressCallback);
        }

        protected override Request CreateDownloadRequest(string fileUri, RequestPriority priority)
        {
            return new DownloadFileRequest(Status, fileUri, priority);
        }

        protected override Stream GetPartDataStream(Response response)
        {
            return ((DownloadFileResponse)response).PartDataStream;
        }

        protected override string GetErrorMessage(Response response)
        {
            var error = ((GoogleDriveResponse)response).Error;
            // Message is preferred, then Description, then Error; a response without an error
            // object gives null, and GetCloudEventArgs then uses the caller's text.
            return error == null ? null : error.Message ?? error.Description ?? error.Error;
        }

        private CloudFile ToCloudFile(Network.Requesting.GoogleDrive.File item)
        {
            if (item == null)
            {
                return null;
            }
            // The folder test is an exact match against the folder MIME constant; anything else
            // becomes a file.
            var file = item.MimeType == GoogleConst.googleFolderMime ? new CloudFolder(this) : new CloudFile(this);
            file.CloudId = item.Id;
            // The first parent's id is taken as ParentId, and an item without a parent list gets
            // null.
            file.ParentId = item.Parents == null ? null : item.Parents.Select(parent => parent.Id).FirstOrDefault();
            file.Name = file.Title = item.Title;
            file.IsDir = item.MimeType == GoogleConst.googleFolderMime;
            file.MimeType = item.MimeType;
            // A missing size reads as 0, and a missing creation date as DateTime.MinValue.
            file.Size = item.FileSize ?? 0;
            file.CreationTime = item.CreatedDate ?? default(DateTime);
            DateTime modified;
            // The raw modified date is parsed with the invariant culture and adjusted to UTC; if
            // it does not parse, ModificationTime keeps the value CloudFile starts with.
            if (DateTime.TryParse(item.ModifiedDateRaw, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out modified))
            {
                file.ModificationTime = modified;
            }
            // The download URL is taken as the reply gives it, for files and folders alike.
            file.DownloadUrl = item.DownloadUrl;
            return file;
        }
    }
}
