/*
 * Declares the contracts between the app and online storage. ICloudService ties a user service and
 * three folder roots together, and IUserService drives sign-in, subscription, user and terms
 * requests. ICloudFile and ICloudFolder expose remote items whose asynchronous calls answer
 * through events or callbacks. IStorageAdapter is the internal per-provider layer, and each of its
 * methods takes a callback. Folder listings page through IPagingAdapter and IPagingEntry. Creating
 * a file goes from IUploadFile to an ICreateResult, and then to an IUploadParameter that is
 * uploaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// One online storage: sign-in, subscription and the roots to back up to, restore from and
    /// browse.
    /// </summary>
    public interface ICloudService
    {
        bool IsAuthorized { get; }
        IUserService UserService { get; }
        /// <summary>
        /// Separate roots for backing up, restoring and browsing, each an ICloudFolder; OneDrive
        /// marks the folder it fetches as root through IsRoot.
        /// </summary>
        ICloudFolder BackupRoot { get; }
        ICloudFolder RestoreRoot { get; }
        ICloudFolder BrowserRoot { get; }
        CloudFeatures Features { get; }

        /// <summary>
        /// These methods return nothing; their outcomes are exposed through the events of matching
        /// names below.
        /// </summary>
        void Authorize(string userName, string password);
        void Revoke();
        void SubscribeService();
        /// <summary>
        /// SetToken and MigrateToken take an existing token string instead of a user name and
        /// password.
        /// </summary>
        void SetToken(string token);
        void MigrateToken(string token);
        /// <summary>
        /// Its result is a MaintanceMode, which reads the reply's "maintenance" flag and "message"
        /// text.
        /// </summary>
        void CheckMaintanceMode();

        event EventHandler<CloudServiceEventArgs> Authorized;
        event EventHandler<CloudServiceEventArgs> Revoked;
        event EventHandler<CloudServiceEventArgs> ServiceSubscribed;
        event EventHandler<CloudServiceWithDataEventArgs<MaintanceMode>> MaintanceModeChecked;
        /// <summary>
        /// The only event here without a method of its own on this interface.
        /// </summary>
        event EventHandler<ProxyAuthorizationRequiredEventArgs> ProxyAuthorizationRequired;
    }

    public interface ICloudConfiguration
    {
        /// <summary>
        /// Takes and returns nothing, so the implementation itself holds the data it saves.
        /// </summary>
        void SaveData();
    }

    public interface IUserService
    {
        /// <summary>
        /// The queue that carries this service's requests; provider adapters such as
        /// OneDriveAdapter are also built on a RequestQueue.
        /// </summary>
        RequestQueue RequestQueue { get; }
        Properties Properties { get; }
        StorageAuthoization StorageAuthoization { get; }
        bool IsAuthorized { get; }
        IStorageUser User { get; }
        IStorageSubscription Subscription { get; }

        void Authorize(string userName, string password);
        void Revoke();
        void Subscribe();
        void SetToken(string token);
        void MigrateToken(string token);
        void CheckMaintanceMode();
        void RequestUser();
        /// <summary>
        /// RequestUserImpl exposes a cache choice that RequestUser does not take; it matches the
        /// useCache parameter of IStorageAdapter.GetUserInfoAsync.
        /// </summary>
        void RequestUserImpl(bool useCache);
        void RequestSubscriptions();
        /// <summary>
        /// The adapter's AcceptTOS takes the same e-mail and date, plus a callback.
        /// </summary>
        void AcceptTOS(string email, DateTime date);

        event EventHandler<CloudServiceEventArgs> Authorized;
        event EventHandler<CloudServiceEventArgs> Revoked;
        event EventHandler<CloudServiceEventArgs> Subscribed;
        event EventHandler<CloudServiceWithDataEventArgs<MaintanceMode>> MaintanceModeChecked;
        /// <summary>
        /// These events carry plain CloudServiceEventArgs with no data payload, unlike
        /// MaintanceModeChecked; the user and subscription are exposed through the User and
        /// Subscription properties.
        /// </summary>
        event EventHandler<CloudServiceEventArgs> UserReady;
        event EventHandler<CloudServiceEventArgs> TOSAccepted;
        event EventHandler<CloudServiceEventArgs> AllPlansReady;
        event EventHandler<CloudServiceEventArgs> SubscriptionsReady;
        event EventHandler<CloudServiceEventArgs> SubscriptionUpgraded;
        event EventHandler<CloudServiceEventArgs> SubscriptionUpgradeCancelled;
        event EventHandler<CloudServiceEventArgs> UpgradePricesReady;
    }

    public interface IStorageUser
    {
        string Displayname { get; set; }
        string Email { get; set; }
        string Firstname { get; set; }
        string Lastname { get; set; }
    }

    public interface IStorageSubscription
    {
        /// <summary>
        /// Nullable, so a missing value stays distinct from zero; OneDrive sets UsedSpace to the
        /// quota total minus the remaining space.
        /// </summary>
        long? TotalSpace { get; set; }
        long? UsedSpace { get; set; }
        bool IsPaidVersion { get; }
        bool IsProFeatureEnable { get; }
        bool IsUnlimitedAccount { get; }
    }

    /// <summary>
    /// The token, its type, and the refresh token that IStorageAdapter.RefreshToken exchanges for a
    /// new IToken.
    /// </summary>
    public interface IToken
    {
        string Token { get; }
        string TokenType { get; }
        string RefreshToken { get; }
    }

    public interface ICloudFile
    {
        CloudUsage CloudUsage { get; }
        /// <summary>
        /// OneDrive reads CloudId from the drive item's id and ParentId from its parent reference,
        /// leaving ParentId null when there is none.
        /// </summary>
        string CloudId { get; }
        string ParentId { get; }
        string LinkId { get; }
        string Name { get; }
        long Size { get; }
        DateTime ModificationTime { get; }
        DateTime CreationTime { get; }
        bool IsDir { get; }
        string MimeType { get; }
        string Title { get; }
        string FileUrl { get; }
        string UploadUrl { get; }
        string DownloadUrl { get; }
        string ThumbnailUrl { get; }
        string PreviewUrl { get; }
        string StreamUrl { get; }
        /// <summary>
        /// OneDrive sets File to the local content stream on the placeholder file it builds for an
        /// upload session.
        /// </summary>
        Stream File { get; }
        /// <summary>
        /// Passed along with downloads; IStorageAdapter.DownloadFileAsync takes such headers next
        /// to the file address.
        /// </summary>
        IEnumerable<string> Headers { get; }

        void Close();
        /// <summary>
        /// The returned objects are handles for the matching cancel methods; OneDrive's upload
        /// returns the very context its CancelUploadFile expects.
        /// </summary>
        object DownloadFileAsync(string savePath);
        void CancelDownloadFile(object context);
        object UploadFileAsync(IUploadParameter uploadParameter);
        void CancelUploadFile(object context);

        event EventHandler<CloudServiceEventArgs> FileDownloaded;
        event EventHandler<CloudServiceProgressEventArgs> FileDownloadingProgress;
        event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> FileUploaded;
        event EventHandler<CloudServiceProgressEventArgs> FileUploadingProgress;
    }

    public interface ICloudFolder : ICloudFile
    {
        bool IsRoot { get; }
        IEnumerable<ICloudFile> Children { get; }
        IPagingAdapter PagingAdapter { get; }

        /// <summary>
        /// Each query comes as an overload without a callback, paired with an event below, and one
        /// with a callback of the same data type. Defaults ask for the first 100 items, sorted by
        /// name ascending, with hidden items left out and no filter.
        /// </summary>
        void GetChildrenAsync(int offset = 0, int maxCount = 100, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null);
        void GetChildrenAsync(Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, int offset = 0, int maxCount = 100, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null);
        /// <summary>
        /// Takes a ready paging entry as IPagingAdapter produces; OneDrive updates that entry in
        /// place after each page.
        /// </summary>
        void GetChildrenAsync(Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, IPagingEntry paging);
        /// <summary>
        /// Looks a child up by name; OneDrive compares names case-insensitively and reads page
        /// after page.
        /// </summary>
        void FindChildAsync(string childName);
        void FindChildAsync(string childName, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback);
        /// <summary>
        /// GetChildAsync looks an id up under this folder, while GetItemAsync looks an id up with
        /// no parent; the adapter's GetItemAsync takes no parentId.
        /// </summary>
        void GetChildAsync(string cloudId);
        void GetChildAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback);
        /// <summary>
        /// The ICreateResult tells whether the content was already sent or still has to go through
        /// UploadFileAsync.
        /// </summary>
        void CreateChildAsync(IUploadFile file);
        void CreateChildAsync(IUploadFile file, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback);
        void GetItemAsync(string cloudId);
        void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback);
        /// <summary>
        /// Returns the file object directly rather than through an event.
        /// </summary>
        ICloudFile CreateFile4Restore(string downloadUrl);

        event EventHandler<CloudServiceWithDataEventArgs<ChildrenParameters>> ChildrenReady;
        event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> ChildFound;
        event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> ChildGot;
        event EventHandler<CloudServiceWithDataEventArgs<ICreateResult>> ChildCreated;
        event EventHandler<CloudServiceWithDataEventArgs<ICloudFile>> ItemGot;
    }

    /// <summary>
    /// What one provider's service does; each call queues its requests and reports through its
    /// callback.
    /// </summary>
    internal interface IStorageAdapter
    {
        /// <summary>
        /// RootId is the provider's id for the root; OneDrive returns a fixed constant.
        /// </summary>
        CloudStorageProvider Provider { get; }
        IPagingAdapter PagingAdapter { get; }
        string RootId { get; }
        IToken Token { get; set; }
        CloudFeatures Features { get; }

        /// <summary>
        /// Three ways to get an IToken: from credentials, from an authorization code, and from a
        /// refresh token.
        /// </summary>
        void Authorize(string userName, string password, Action<CloudServiceWithDataEventArgs<IToken>> callback);
        void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback);
        void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback);
        void RevokeToken(Action<CloudServiceEventArgs> callback);
        void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback);
        void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback);
        void RefreshStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback);
        /// <summary>
        /// Browse and transfer calls take a RequestPriority, while account calls do not.
        /// </summary>
        void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority);
        void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority);
        void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority);
        void GetChildAsync(string cloudId, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority);
        void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority);
        void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority);
        /// <summary>
        /// Downloaded data arrives as a Stream in the finished callback, kept separate from the
        /// progress callback; the returned object goes to CancelDownloadFile.
        /// </summary>
        object DownloadFileAsync(string fileUri, string fileId, string savePath, IEnumerable<string> headers,
            Action<CloudServiceWithDataEventArgs<Stream>> fileDownloadedCallback,
            Action<CloudServiceProgressEventArgs> fileDownloadingProgressCallback, RequestPriority priority);
        void CancelDownloadFile(object context);
        /// <summary>
        /// The returned object goes to CancelUploadFile; for OneDrive it is the request context
        /// whose running chunk the cancel stops.
        /// </summary>
        object UploadFileAsync(IUploadParameter uploadParameter,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback, RequestPriority priority);
        void CancelUploadFile(object context);
        void CheckMaintanceMode(Action<CloudServiceWithDataEventArgs<MaintanceMode>> callback);
        void AcceptTOS(string email, DateTime date, Action<CloudServiceEventArgs> callback);
    }

    /// <summary>
    /// Carries the target address and the content stream for UploadFileAsync; OneDrive requires its
    /// own subtype, which also carries the session's expected ranges.
    /// </summary>
    public interface IUploadParameter
    {
        bool IsCreated { get; }
        string FileUri { get; }
        Stream File { get; }
    }

    public interface ICreateResult
    {
        /// <summary>
        /// For OneDrive, a folder or a small file comes back with both flags true and File set; an
        /// upload session leaves both flags false, with the content still to send.
        /// </summary>
        bool IsStreamUploaded { get; }
        bool IsCreated { get; }
        ICloudFile File { get; }
        /// <summary>
        /// Wraps the content stream into the parameter that is handed to UploadFileAsync.
        /// </summary>
        IUploadParameter CreateUploadParemeter(Stream fileStream);
    }

    public interface IPagingAdapter
    {
        /// <summary>
        /// First builds the entry for the first page from the page size, offset, sort, hidden flag
        /// and filter; Next derives the entry for the following page from the previous one.
        /// </summary>
        IPagingEntry First(int maxCount, int offset, SortBy sortBy = SortBy.Name_Asce, bool isShowHidden = false, string filter = null);
        IPagingEntry Next(IPagingEntry prev);
    }

    public interface IPagingEntry
    {
        /// <summary>
        /// The page size the adapter asks the provider for.
        /// </summary>
        int MaxCount { get; }
    }

    /// <summary>
    /// A local file or folder to create in the cloud.
    /// </summary>
    public interface IUploadFile
    {
        string Name { get; set; }
        string LocalPath { get; set; }
        DateTime ModificationTime { get; set; }
        DateTime CreationTime { get; set; }
        bool IsDir { get; set; }
        long Size { get; set; }
        /// <summary>
        /// OneDrive sends this stream in one request for a small file, and copies it onto the
        /// session placeholder for a large one.
        /// </summary>
        Stream OriginalStream { get; set; }
        bool IsCancelled { get; set; }
        ICloudFile CloudFile { get; set; }

        void CancelUploading();
        /// <summary>
        /// These two methods take the same argument types as the Uploaded and UploadingProgress
        /// events below.
        /// </summary>
        void ReportUploaded(CloudServiceEventArgs args);
        void ReportUploadingProgress(CloudServiceProgressEventArgs args);

        event EventHandler<CloudServiceEventArgs> Uploaded;
        event EventHandler<CloudServiceProgressEventArgs> UploadingProgress;
    }

    /// <summary>
    /// The signed-in user as the service keeps it; each provider's user is copied into it.
    /// </summary>
    internal class StorageUser : IStorageUser
    {
        /// <summary>
        /// OneDrive fills Displayname, Firstname and Email from the profile and does not set
        /// Lastname.
        /// </summary>
        public string Displayname { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
    }
}
