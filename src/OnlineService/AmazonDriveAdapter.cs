/*
 * Adapts the Amazon Drive REST API to the storage adapter contract that DriveAdapter defines. Each
 * operation builds a request carrying the shared AmazonDriveStatus and hands it to the base
 * class's Queue, QueueToken or QueueUpload. Inside the callback, ToCloudFile maps the reply's
 * nodes to CloudFile or CloudFolder. Creating a file takes two calls: CreateChildAsync returns a
 * result built locally without contacting the server, and UploadFileAsync then creates the node
 * together with its content, or overwrites an existing one. The root's id is cached in a field
 * once GetRootFolderAsync has read the root.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;
using BackItUp.Network.Requesting.CloudDrive;
using BackItUp.Network.Requesting.DriveBase;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// Amazon Drive through its REST API. A file is created together with its content, so
    /// CreateChildAsync only prepares it and UploadFileAsync sends it.
    /// </summary>
    internal class AmazonDriveAdapter : DriveAdapter
    {
        /// <summary>
        /// Null until GetRootFolderAsync receives a root that is a folder; RootId returns this
        /// field as it stands, so callers reading RootId earlier get null.
        /// </summary>
        private string rootId;

        /// <summary>
        /// Hands the Amazon status and paging adapter to the base class; the Status property's cast
        /// relies on the status passed here.
        /// </summary>
        public AmazonDriveAdapter(RequestQueue reqQueue)
            : base(reqQueue, new AmazonDriveStatus(), new AmazonDrivePagingAdapter())
        {
        }

        private AmazonDriveStatus Status
        {
            get { return (AmazonDriveStatus)driveStatus; }
        }

        public override CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.AmazonDrive; }
        }

        /// <summary>
        /// The root node's id, known once the root has been read.
        /// </summary>
        public override string RootId
        {
            get { return rootId; }
        }

        public override void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // Exchanges an authorization code for a token. Null is passed as the fallback refresh
            // token, so the stored refresh token is only the one the reply carries.
            var request = new GetTokenRequest(Status, new GetTokenEntry { Code = code, ClientId = CloudClientKeys.ClientId, ClientSecret = CloudClientKeys.ClientSecret });
            QueueToken(request, () => ((GetTokenResponse)request.Response).Token, null, callback);
        }

        public override void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // Refreshing uses the same token request with a refresh entry; the refresh token
            // passed in is kept whenever the reply carries none.
            var request = new GetTokenRequest(Status, new RefreshTokenEntry { RefreshToken = refreshToken, ClientId = CloudClientKeys.ClientId, ClientSecret = CloudClientKeys.ClientSecret });
            QueueToken(request, () => ((GetTokenResponse)request.Response).Token, refreshToken, callback);
        }

        public override void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback)
        {
            var request = new GetProfileRequest(Status);
            Queue(request, e =>
            {
                var profile = ((GetProfileResponse)request.Response).Profile;
                // A reply without a profile gives null data; the success flag still comes from the
                // response.
                var user = profile == null ? null : new StorageUser { Displayname = profile.Name, Email = profile.Email };
                callback?.Invoke(GetCloudEventArgs<IStorageUser>(request.Response, e, user, "Get user info failed"));
            });
        }

        public override void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback)
        {
            var request = new GetQuotaRequest(Status);
            Queue(request, e =>
            {
                var quota = ((GetQuotaResponse)request.Response).Quota;
                // Used space is derived, not read: a quota of 100 with 40 available gives 60 used.
                var subscription = quota == null ? null : new DriveSubscription { TotalSpace = quota.Quota, UsedSpace = quota.Quota - quota.Available };
                callback?.Invoke(GetCloudEventArgs<IStorageSubscription>(request.Response, e, subscription, "Get subscription failed"));
            });
        }

        public override void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority)
        {
            var request = ListNodesRequest.CreateRootRequest(Status, priority);
            Queue(request, e =>
            {
                var list = ((ListNodesResponse)request.Response).NodeList;
                // The root request lists nodes and the first one is taken as the root; a missing
                // list, an empty list or a first node that is not a folder yields null through the
                // as-cast.
                var root = list == null || list.Data == null ? null : ToCloudFile(list.Data.FirstOrDefault()) as CloudFolder;
                if (root != null)
                {
                    root.IsRoot = true;
                    // Side effect that RootId depends on: it answers only after this branch has
                    // run once.
                    rootId = root.CloudId;
                }
                callback?.Invoke(GetCloudEventArgs<ICloudFolder>(request.Response, e, root, "Get root failed"));
            });
        }

        /// <summary>
        /// One page of at most MaxCount children; the next starts from the reply's nextToken.
        /// </summary>
        public override void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority)
        {
            var pagingEntry = paging as AmazonDrivePagingEntry;
            // The entry must be the Amazon kind, because the request reads its MaxCount and
            // PageToken.
            DiagnoseHelper.CheckArgument(pagingEntry, "paging is null");
            var request = ListNodesRequest.CreateChildrenRequest(Status, folderId, pagingEntry.MaxCount, pagingEntry.PageToken, priority);
            Queue(request, e =>
            {
                ChildrenParameters children = null;
                var list = ((ListNodesResponse)request.Response).NodeList;
                // The entry is changed only on success, so after a failed or cancelled page the
                // same entry asks for the same page again.
                if (e.State == ReadyState.Success && list != null)
                {
                    pagingEntry.ItemId = folderId;
                    // NextToken is stored before ToChildren runs, because ToChildren asks the
                    // paging adapter for the next entry from this updated entry.
                    pagingEntry.PageToken = list.NextToken;
                    // Missing Data is read as an empty page, so a successful reply always gives a
                    // non-null list of children.
                    children = ToChildren((list.Data ?? new AmazonNode[0]).Select(ToCloudFile).ToList<ICloudFile>(), pagingEntry);
                }
                callback?.Invoke(GetCloudEventArgs(request.Response, e, children, "Get children failed"));
            });
        }

        public override void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // The find request filters parentId's children by name; the first match is returned,
            // and no match gives null data.
            var request = ListNodesRequest.CreateFindRequest(Status, parentId, name, priority);
            Queue(request, e =>
            {
                var list = ((ListNodesResponse)request.Response).NodeList;
                var file = list == null || list.Data == null ? null : ToCloudFile(list.Data.FirstOrDefault());
                callback?.Invoke(GetCloudEventArgs<ICloudFile>(request.Response, e, file, "Find file failed"));
            });
        }

        public override void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            var request = new NodeRequest(Status, cloudId, priority);
            // A reply without a node gives null data through ToCloudFile.
            Queue(request, e => callback?.Invoke(GetCloudEventArgs<ICloudFile>(request.Response, e,
                ToCloudFile(((NodeResponse)request.Response).Node), "Get file failed")));
        }

        /// <summary>
        /// A folder is created at once. A file is only prepared: the result's file sends the
        /// content, which creates it.
        /// </summary>
        public override void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority)
        {
            // Files send no request here; only folders are created at once.
            if (!file.IsDir)
            {
                // The MIME type is looked up from the file name's extension, so a name such as
                // "a.txt" gives "text/plain".
                var contentType = MimeMapping.GetMimeMapping(file.Name);
                var result = new AmazonDriveCreateResult
                {
                    Name = file.Name,
                    ParentId = parentId,
                    StreamContentType = contentType,
                    File = new CloudFile(this) { Name = file.Name, Title = file.Name, ParentId = parentId, MimeType = contentType, Size = file.Size, File = file.OriginalStream }
                };
                // The callback runs synchronously on the caller's thread with success, not
                // cancelled and no exception; IsStreamUploaded is left unset here, unlike in the
                // folder branch, so the content is still to be sent through UploadFileAsync.
                callback?.Invoke(new CloudServiceWithDataEventArgs<ICreateResult>(result, true, false, null));
                return;
            }
            // A folder is created by name under parentId in one request.
            var request = new NodeRequest(Status, file.Name, parentId, priority);
            Queue(request, e =>
            {
                var folder = ToCloudFile(((NodeResponse)request.Response).Node);
                // IsStreamUploaded is set because a folder has no content to send; a reply without
                // a node gives a null result.
                var created = folder == null ? null : new AmazonDriveCreateResult { IsStreamUploaded = true, Name = file.Name, ParentId = parentId, File = folder };
                callback?.Invoke(GetCloudEventArgs<ICreateResult>(request.Response, e, created, "Create folder failed"));
            });
        }

        /// <summary>
        /// Replaces the content of a file that exists, else creates the file with the content.
        /// </summary>
        public override object UploadFileAsync(IUploadParameter uploadParameter,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback,
            RequestPriority priority)
        {
            var param = uploadParameter as AmazonDriveUploadParameter;
            DiagnoseHelper.CheckArgument(param, "uploadParameter");
            // IsCreated selects the request form: with a node id, the content replaces that node's
            // content; otherwise the name and parent create the file together with its content.
            var request = param.IsCreated
                ? new UploadFileRequest(Status, param.CloudId, param.StreamContentType, param.File, priority)
                : new UploadFileRequest(Status, param.Name, param.ParentId, param.StreamContentType, param.File, priority);
            // The stored node is read only when the response succeeded; the returned context is
            // what CancelUploadFile takes.
            return QueueUpload(request, () => ToCloudFile(((NodeResponse)request.Response).Node), fileUploadedCallback, fileUploadingProgressCallback);
        }

        protected override Request CreateDownloadRequest(string fileUri, RequestPriority priority)
        {
            return new DownloadFileRequest(Status, fileUri, priority);
        }

        protected override Stream GetPartDataStream(Response response)
        {
            // The base class's progress handler writes whatever part stream this returns and skips
            // a null one.
            return ((DownloadFileResponse)response).PartDataStream;
        }

        protected override string GetErrorMessage(Response response)
        {
            // The drive's own error text; when it is null, GetCloudEventArgs falls back to the
            // caller's message.
            return ((AmazonDriveResponse)response).Message;
        }

        private CloudFile ToCloudFile(AmazonNode node)
        {
            if (node == null)
            {
                return null;
            }
            // Only the exact kind "FOLDER" makes a folder; every other kind becomes a plain file.
            bool isDir = node.Kind == "FOLDER";
            var file = isDir ? new CloudFolder(this) : new CloudFile(this);
            file.CloudId = node.Id;
            // The first parent is taken as ParentId; a node without a parent list gets null.
            file.ParentId = node.Parents == null ? null : node.Parents.FirstOrDefault();
            file.Name = file.Title = node.Name;
            file.IsDir = isDir;
            // The offsets are converted to UTC DateTime values.
            file.CreationTime = node.CreatedDate.UtcDateTime;
            file.ModificationTime = node.ModifiedDate.UtcDateTime;
            // Size and MIME type come from the content properties; without them, both keep the
            // values CloudFile starts with.
            if (node.ContentProperties != null)
            {
                file.Size = node.ContentProperties.Size;
                file.MimeType = node.ContentProperties.ContentType;
            }
            if (!isDir)
            {
                // Files download from the content server: node id "abc" gives ContentServerUri +
                // "nodes/abc/content". Folders get no download URL.
                file.DownloadUrl = AmazonDriveRequest.ContentServerUri + "nodes/" + node.Id + "/content";
            }
            return file;
        }
    }
}
