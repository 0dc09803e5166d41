/*
 * Implements the storage adapter for OneDrive on top of DriveAdapter. Each method builds a request
 * on the shared OneDriveStatus and queues it. When the request finishes, the typed response
 * becomes cloud files, a user or a subscription through ToCloudFile and the base class's
 * GetCloudEventArgs, and then the caller's callback runs. Listing and name lookup follow the
 * reply's next link from page to page. Creating a file either creates the item directly or opens
 * an upload session, whose content UploadFileAsync sends as a chain of chunk requests.
 * CancelUploadFile clears the shared context, so the chain stops and a session-cancel request is
 * queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.Network.Requesting.OneDrive;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// OneDrive through Microsoft Graph. A file of at most 4 MB goes up in one request; a larger one
    /// through an upload session, chunk by chunk.
    /// </summary>
    internal class OneDriveAdapter : DriveAdapter
    {
        /// <summary>
        /// OneDrive's limit for a one-request upload.
        /// </summary>
        private const long SmallFileLimit = 4 * 1024 * 1024;
        /// <summary>
        /// Page size used only while searching by name; it is larger than the interface's default
        /// listing size of 100.
        /// </summary>
        private const int FindPageSize = 200;

        /// <summary>
        /// The base class keeps the OneDriveStatus given here as driveStatus, which the Status
        /// property casts back.
        /// </summary>
        public OneDriveAdapter(RequestQueue reqQueue)
            : base(reqQueue, new OneDriveStatus(), new OneDrivePagingAdapter())
        {
        }

        private OneDriveStatus Status
        {
            // The cast holds because the constructor always passes a OneDriveStatus.
            get { return (OneDriveStatus)driveStatus; }
        }

        public override CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.OneDrive; }
        }

        public override string RootId
        {
            get { return OneDriveConst.RootId; }
        }

        /// <summary>
        /// Doubles each single quote, for a name inside quotes in an address or filter.
        /// </summary>
        public static string EscapeFilterValue(string value)
        {
            // For example, Bob's becomes Bob''s. The value must not be null, or Replace throws.
            return value.Replace("'", "''");
        }

        public override void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            var request = new GetTokenRequest(Status, new OneDriveGetTokenEntry { Code = code, ClientId = CloudClientKeys.ClientId, ClientSecret = CloudClientKeys.ClientSecret });
            // The lambda reads the token only after the response exists; null goes as the previous
            // refresh token, while RefreshToken passes its own.
            QueueToken(request, () => ((GetTokenResponse)request.Response).Token, null, callback);
        }

        public override void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            var request = new RefreshTokenRequest(Status, new RefreshTokenEntry { RefreshToken = refreshToken, ClientId = CloudClientKeys.ClientId, ClientSecret = CloudClientKeys.ClientSecret });
            // Passes the refresh token it was given to QueueToken along with the new token's
            // reader.
            QueueToken(request, () => ((GetTokenResponse)request.Response).Token, refreshToken, callback);
        }

        public override void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback)
        {
            var request = new GetUserInfoRequest(Status);
            Queue(request, e =>
            {
                var profile = ((GetUserInfoResponse)request.Response).UserInfo;
                // A missing profile gives a null user, which still goes through GetCloudEventArgs,
                // so failure text and state come from the response.
                var user = profile == null ? null : new StorageUser { Displayname = profile.DisplayName, Firstname = profile.GivenName, Email = profile.Email };
                callback?.Invoke(GetCloudEventArgs<IStorageUser>(request.Response, e, user, "Get user info failed"));
            });
        }

        public override void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback)
        {
            var request = new AboutRequest(Status);
            Queue(request, e =>
            {
                var about = ((AboutResponse)request.Response).About;
                var quota = about == null ? null : about.Quota;
                // For example, a total of 1000 and 250 remaining gives UsedSpace 750. A missing
                // about or quota yields a null subscription.
                var subscription = quota == null ? null : new DriveSubscription { TotalSpace = quota.Total, UsedSpace = quota.Total - quota.Remaining };
                callback?.Invoke(GetCloudEventArgs<IStorageSubscription>(request.Response, e, subscription, "Get subscription failed"));
            });
        }

        public override void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority)
        {
            var request = new GetRootRequest(Status, priority);
            Queue(request, e =>
            {
                // ToCloudFile returns a CloudFolder only for a directory item; for anything else
                // the cast gives null and the callback receives no root.
                var root = ToCloudFile(((GetRootResponse)request.Response).Root) as CloudFolder;
                if (root != null)
                {
                    root.IsRoot = true;
                }
                callback?.Invoke(GetCloudEventArgs<ICloudFolder>(request.Response, e, root, "Get root failed"));
            });
        }

        /// <summary>
        /// One page of at most MaxCount children; the next page is the reply's @odata.nextLink.
        /// </summary>
        public override void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority)
        {
            var pagingEntry = paging as OneDrivePagingEntry;
            // The entry must be a OneDrivePagingEntry; any other type becomes null here and fails
            // the argument check.
            DiagnoseHelper.CheckArgument(pagingEntry, "paging is null");
            // The first page is addressed by folder id and MaxCount; later pages reuse the full
            // address saved from the previous reply.
            var request = pagingEntry.PageUri != null
                ? new ListChildrenRequest(Status, pagingEntry.PageUri, priority)
                : new ListChildrenRequest(Status, folderId, pagingEntry.MaxCount, priority);
            Queue(request, e =>
            {
                ChildrenParameters children = null;
                var list = ((ListChildrenResponse)request.Response).FileList;
                if (e.State == ReadyState.Success)
                {
                    // The entry is updated in place, so passing it again fetches the next page.
                    // When the reply has no next link, PageUri becomes null and the next call
                    // starts over at the first page.
                    pagingEntry.ItemId = folderId;
                    pagingEntry.PageUri = list.NextLink;
                    // A reply without items gives an empty list rather than null.
                    children = ToChildren((list.Items ?? new DriveItem[0]).Select(ToCloudFile).ToList<ICloudFile>(), pagingEntry);
                }
                callback?.Invoke(GetCloudEventArgs(request.Response, e, children, "Get children failed"));
            });
        }

        /// <summary>
        /// Reads the parent's children page after page until one has the name; null data when none
        /// has.
        /// </summary>
        public override void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // A fresh entry on each call, so every search starts from the first page of the
            // parent.
            FindChild(new OneDriveItemPagingEntry { ItemId = parentId, Name = name, Priority = priority, MaxCount = FindPageSize }, callback);
        }

        private void FindChild(OneDriveItemPagingEntry paging, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback)
        {
            var request = paging.PageUri != null
                ? new ListChildrenRequest(Status, paging.PageUri, paging.Priority)
                : new ListChildrenRequest(Status, paging.ItemId, paging.MaxCount, paging.Priority);
            Queue(request, e =>
            {
                var list = ((ListChildrenResponse)request.Response).FileList;
                // The first item whose name matches ignoring case wins; for example, Report.TXT
                // matches report.txt.
                var item = (list.Items ?? new DriveItem[0]).FirstOrDefault(child => string.Equals(child.Name, paging.Name, StringComparison.OrdinalIgnoreCase));
                // Another page is queued only when the request succeeded, nothing matched and a
                // next link exists. Otherwise the callback gets the match, or null data when none
                // was found.
                if (e.State == ReadyState.Success && item == null && list.NextLink != null)
                {
                    paging.PageUri = list.NextLink;
                    FindChild(paging, callback);
                    return;
                }
                callback?.Invoke(GetCloudEventArgs<ICloudFile>(request.Response, e, ToCloudFile(item), "Find file failed"));
            });
        }

        public override void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            var request = new GetFileRequest(Status, cloudId, priority);
            Queue(request, e => callback?.Invoke(GetCloudEventArgs<ICloudFile>(request.Response, e,
                ToCloudFile(((GeneralFileResponse)request.Response).File), "Get file failed")));
        }

        /// <summary>
        /// A folder, and a file of at most 4 MB, are created at once; a larger file gets an upload
        /// session whose content the caller sends through the result's file.
        /// </summary>
        public override void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority)
        {
            // The limit is 4 MB, 4194304 bytes: a file of exactly 4194304 bytes goes in one
            // request, while one of 4194305 bytes gets a session. A folder takes this path
            // whatever its Size.
            if (file.IsDir || file.Size <= SmallFileLimit)
            {
                var request = file.IsDir
                    ? (Request)new CreateFolderRequest(Status, file.Name, parentId, priority)
                    : new UploadSmallFileRequest(Status, file.OriginalStream, file.Name, parentId, priority);
                Queue(request, e =>
                {
                    var created = ToCloudFile(((GeneralFileResponse)request.Response).File);
                    // Both flags are set because the content already went up with the request; a
                    // reply without a file gives a null result.
                    var result = created == null ? null : new OneDriveCreateResult { IsCreated = true, IsStreamUploaded = true, CloudFile = created };
                    callback?.Invoke(GetCloudEventArgs<ICreateResult>(request.Response, e, result, "Create file failed"));
                });
                return;
            }
            // Here only a session is opened, and the result's two flags keep their default values.
            var sessionRequest = new CreateUploadSessionRequest(Status, file.Name, parentId, priority);
            Queue(sessionRequest, e =>
            {
                OneDriveCreateResult result = null;
                var session = ((CreateUploadSessionResponse)sessionRequest.Response).UploadSession;
                if (session != null)
                {
                    result = new OneDriveCreateResult
                    {
                        UploadUrl = session.UploadUrl,
                        NextExpectedRanges = session.NextExpectedRanges,
                        CloudFile = new CloudFile(this) { Name = file.Name, Title = file.Name, ParentId = parentId, Size = file.Size, File = file.OriginalStream }
                    };
                }
                callback?.Invoke(GetCloudEventArgs<ICreateResult>(sessionRequest.Response, e, result, "Create upload session failed"));
            });
        }

        /// <summary>
        /// Sends the session's first expected range, then each range that the session still
        /// expects, until the reply holds the stored item. Progress counts the whole file.
        /// </summary>
        public override object UploadFileAsync(IUploadParameter uploadParameter,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback,
            RequestPriority priority)
        {
            var param = uploadParameter as OneDriveUploadParameter;
            // Only a OneDriveUploadParameter works, since the session's expected ranges come from
            // it.
            DiagnoseHelper.CheckArgument(param, "uploadParameter");
            // This context is the handle returned to the caller for CancelUploadFile; its
            // CustomData carries the parameter and priority that every chunk reuses.
            var context = new StreamRequestContext<Request, CloudServiceWithDataEventArgs<ICloudFile>>
            {
                RequestFinishedCallback = fileUploadedCallback,
                RequestProgressCallback = fileUploadingProgressCallback,
                CustomData = new UploadFileAsyncCustomData(param, priority)
            };
            // The session must list at least one expected range, or First throws.
            UploadChunk(context, param.NextExpectedRanges.First());
            return context;
        }

        private void UploadChunk(StreamRequestContext<Request, CloudServiceWithDataEventArgs<ICloudFile>> context, string range)
        {
            var data = (UploadFileAsyncCustomData)context.CustomData;
            var stream = data.UploadParameter.File;
            // The chunk's start offset turns chunk progress into whole-file progress: starting at
            // 327680 with 1000 bytes sent, progress reports 328680 of the stream's length.
            long start = RangeHelper.ParseFromRegex(range).Start;
            var request = new UploadLargeFileRequest(Status, data.UploadParameter.FileUri, data.UploadParameter.ContentType, range, stream, data.RequestPriority);
            request.OnProgressing += (sender, e) =>
                context.RequestProgressCallback?.Invoke(new CloudServiceProgressEventArgs(start + e.Sended, stream.Length, e.LatestSize));
            // Replaced for each chunk, so a cancel always targets the request now running.
            context.Request = request;
            Queue(request, e => OnChunkUploaded(context, (UploadLargeFileResponse)request.Response, e));
        }

        private void OnChunkUploaded(StreamRequestContext<Request, CloudServiceWithDataEventArgs<ICloudFile>> context, UploadLargeFileResponse response, ReadyEventArgs e)
        {
            response.Dispose();
            // The same lock CancelUploadFile takes, so clearing CustomData there and checking it
            // here do not interleave.
            lock (context)
            {
                var result = response.UploadResult;
                // A cleared CustomData means the upload was cancelled; the finished callback gets
                // fresh args with no file, and no further chunk is sent.
                if (context.CustomData == null)
                {
                    context.RequestFinishedCallback?.Invoke(new CloudServiceWithDataEventArgs<ICloudFile>(null, false, true, null));
                }
                else if (response.IsSucceeded && result != null && result.DriveItem == null && !result.UploadSession.NextExpectedRanges.IsNullOrEmpty())
                {
                    UploadChunk(context, result.UploadSession.NextExpectedRanges.First());
                }
                else
                {
                    // Otherwise the upload has ended, either with the stored item or with a
                    // failure that GetCloudEventArgs reports.
                    context.RequestFinishedCallback?.Invoke(GetCloudEventArgs<ICloudFile>(response, e,
                        result == null ? null : ToCloudFile(result.DriveItem), "Upload file failed"));
                }
            }
        }

        /// <summary>
        /// Cancels the running chunk and ends the upload session.
        /// </summary>
        public override void CancelUploadFile(object context)
        {
            var uploadContext = context as StreamRequestContext<Request, CloudServiceWithDataEventArgs<ICloudFile>>;
            if (uploadContext == null)
            {
                // Any other type, null included, is rejected here.
                throw new ArgumentException("Unknow type of upload context");
            }
            UploadFileAsyncCustomData data;
            lock (uploadContext)
            {
                data = (UploadFileAsyncCustomData)uploadContext.CustomData;
                // Clearing CustomData is the signal that OnChunkUploaded checks before sending the
                // next chunk.
                uploadContext.CustomData = null;
                requestQueue.CancelRequest(uploadContext.Request);
            }
            // A repeated cancel finds CustomData already null and queues no second session cancel;
            // the cancel request's result is ignored.
            if (data != null)
            {
                Queue(new CancelUploadSessionRequest(Status, data.UploadParameter.FileUri, data.RequestPriority), e => { });
            }
        }

        /// <summary>
        /// Hook for the base class's download path; the next method reads each downloaded part's
        /// stream from the response that this request produces.
        /// </summary>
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
            var error = ((OneDriveResponse)response).Error;
            // Null when the reply carries no error object.
            return error == null ? null : error.Message;
        }

        private CloudFile ToCloudFile(DriveItem item)
        {
            // A null item maps to null, which lets callers pass FirstOrDefault results and missing
            // replies straight through.
            if (item == null)
            {
                return null;
            }
            var file = item.IsDir() ? new CloudFolder(this) : new CloudFile(this);
            file.CloudId = item.Id;
            file.ParentId = item.ParentReference == null ? null : item.ParentReference.Id;
            // Name and Title both take the item's name. A missing size becomes 0, and both times
            // are converted to UTC.
            file.Name = file.Title = item.Name;
            file.IsDir = item.IsDir();
            file.MimeType = item.File == null ? null : item.File.MimeType;
            file.Size = item.Size ?? 0;
            file.CreationTime = item.CreatedDateTime.UtcDateTime;
            file.ModificationTime = item.LastModifiedDateTime.UtcDateTime;
            file.DownloadUrl = item.DownloadUrl;
            return file;
        }
    }
}
