using System;
using System.Collections.Generic;
using System.IO;
using BackItUp.Network.Requesting;

namespace BackItUp.OnlineService
{
    internal class GoogleDriveAdapter : IStorageAdapter
    {
        private RequestQueue requestQueue;

        public GoogleDriveAdapter(RequestQueue reqQueue)
        {
            requestQueue = reqQueue;
            PagingAdapter = new GoogleDrivePagingAdapter();
        }

        public CloudStorageProvider Provider
        {
            get { return CloudStorageProvider.GoogleDrive; }
        }

        public IPagingAdapter PagingAdapter { get; private set; }

        public string RootId
        {
            get { return BackItUp.Network.Requesting.GoogleDrive.GoogleConst.rootId; }
        }

        public IToken Token { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public CloudFeatures Features { get { throw new NotImplementedException(); } }
        public void Authorize(string userName, string password, Action<CloudServiceWithDataEventArgs<IToken>> callback) { throw new NotImplementedException(); }
        public void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback) { throw new NotImplementedException(); }
        public void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback) { throw new NotImplementedException(); }
        public void RevokeToken(Action<CloudServiceEventArgs> callback) { throw new NotImplementedException(); }
        public void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback) { throw new NotImplementedException(); }
        public void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback) { throw new NotImplementedException(); }
        public void RefreshStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback) { throw new NotImplementedException(); }
        public void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority) { throw new NotImplementedException(); }
        public void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority) { throw new NotImplementedException(); }
        public void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority) { throw new NotImplementedException(); }
        public void GetChildAsync(string cloudId, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority) { throw new NotImplementedException(); }
        public void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority) { throw new NotImplementedException(); }
        public void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority) { throw new NotImplementedException(); }
        public object DownloadFileAsync(string fileUri, string fileId, string savePath, IEnumerable<string> headers, Action<CloudServiceWithDataEventArgs<Stream>> fileDownloadedCallback, Action<CloudServiceProgressEventArgs> fileDownloadingProgressCallback, RequestPriority priority) { throw new NotImplementedException(); }
        public void CancelDownloadFile(object context) { throw new NotImplementedException(); }
        public object UploadFileAsync(IUploadParameter uploadParameter, Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback, Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback, RequestPriority priority) { throw new NotImplementedException(); }
        public void CancelUploadFile(object context) { throw new NotImplementedException(); }
        public void CheckMaintanceMode(Action<CloudServiceWithDataEventArgs<MaintanceMode>> callback) { throw new NotImplementedException(); }
        public void AcceptTOS(string email, DateTime date, Action<CloudServiceEventArgs> callback) { throw new NotImplementedException(); }
    }
}
