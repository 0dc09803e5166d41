/*
 * Holds what the cloud drive adapters share: queuing a request with its callback, turning a
 * finished response into callback arguments, keeping the token, and writing downloads part by
 * part. Queue adds the request, attaches one shared OnReady handler, and only then sets
 * Response.Context to a CallbackContext holding the request's own callback; OnRequestReady finds
 * that callback there and runs it. QueueToken and QueueUpload build on Queue, and every result
 * passes through GetCloudEventArgs, which decides the success flag, the cancellation flag and the
 * error kind. Subclasses supply the requests plus three hooks for downloads and error text, and
 * their requests read the token from driveStatus, which the Token setter keeps in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;
using BackItUp.Network.Requesting.DriveBase;
using BackItUp.OnlineService.Requesting.DriveBase;

namespace BackItUp.OnlineService
{
    /// <summary>
    /// What the cloud drive adapters share, in the manner of EllemexStorageAdapter: each request is
    /// queued with its callback carried in Response.Context, and each handler detaches itself once
    /// it fires. The drive's token is kept in its DriveBaseStatus, which its requests read.
    /// </summary>
    internal abstract class DriveAdapter : IStorageAdapter
    {
        /// <summary>
        /// Every request of the adapter goes through this queue, and cancellation names the request
        /// to it.
        /// </summary>
        protected RequestQueue requestQueue;
        protected DriveBaseStatus driveStatus;
        /// <summary>
        /// Holds what was last assigned to Token, and driveStatus holds the same values for the
        /// requests.
        /// </summary>
        private DriveToken token;

        protected DriveAdapter(RequestQueue reqQueue, DriveBaseStatus status, IPagingAdapter pagingAdapter)
        {
            requestQueue = reqQueue;
            driveStatus = status;
            PagingAdapter = pagingAdapter;
        }

        public abstract CloudStorageProvider Provider { get; }

        public IPagingAdapter PagingAdapter { get; private set; }

        public abstract string RootId { get; }

        /// <summary>
        /// A DriveToken; any other value clears the token.
        /// </summary>
        public IToken Token
        {
            get { return token; }
            set
            {
                token = value as DriveToken;
                if (token != null)
                {
                    // The status is updated in the same setter, so requests queued after this read
                    // the new token.
                    driveStatus.SetToken(token.Token, token.TokenType, token.RefreshToken, token.ExpiresInSeconds);
                }
                else
                {
                    // Clearing passes nulls and a zero expiry to the status as well.
                    driveStatus.SetToken(null, null, null, 0);
                }
            }
        }

        public CloudFeatures Features
        {
            // No optional feature is offered, so callers are not offered overwriting.
            get { return CloudFeatures.None; }
        }

        public void Authorize(string userName, string password, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // Password sign-in, maintenance checks and terms acceptance throw for every drive
            // adapter; the drives obtain tokens through MakeToken.
            throw new NotSupportedException("Only Ellemex Storage is supported");
        }

        public void CheckMaintanceMode(Action<CloudServiceWithDataEventArgs<MaintanceMode>> callback)
        {
            throw new NotSupportedException("Only Ellemex Storage is supported");
        }

        public void AcceptTOS(string email, DateTime date, Action<CloudServiceEventArgs> callback)
        {
            throw new NotSupportedException("Only Ellemex Storage is supported");
        }

        public abstract void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback);

        public abstract void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback);

        /// <summary>
        /// Only forgets the token.
        /// </summary>
        public void RevokeToken(Action<CloudServiceEventArgs> callback)
        {
            // Nothing is sent to the drive: the token is only cleared locally, and the callback
            // reports success at once.
            Token = null;
            if (callback != null)
            {
                callback.Invoke(new CloudServiceEventArgs(true, false, null));
            }
        }

        public abstract void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback);

        public abstract void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback);

        public void RefreshStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback)
        {
            // No value is cached here, so a refresh sends the same request as a read.
            GetStorageSubscriptionAsync(callback);
        }

        public abstract void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority);

        public abstract void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority);

        public abstract void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority);

        public abstract void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority);

        public void GetChildAsync(string cloudId, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // Items are looked up by id alone, so parentId is ignored.
            GetItemAsync(cloudId, callback, priority);
        }

        public abstract void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority);

        public abstract object UploadFileAsync(IUploadParameter uploadParameter,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback,
            RequestPriority priority);

        /// <summary>
        /// The request that downloads the content at fileUri.
        /// </summary>
        protected abstract Request CreateDownloadRequest(string fileUri, RequestPriority priority);

        /// <summary>
        /// The part that the download request's response received last.
        /// </summary>
        protected abstract Stream GetPartDataStream(Response response);

        /// <summary>
        /// The drive's own error message in a failed response, if it has one.
        /// </summary>
        protected abstract string GetErrorMessage(Response response);

        /// <summary>
        /// Writes the content part by part to savePath, or to memory without one; a failed or
        /// cancelled download leaves no file.
        /// </summary>
        public object DownloadFileAsync(string fileUri, string fileId, string savePath, IEnumerable<string> headers,
            Action<CloudServiceWithDataEventArgs<Stream>> fileDownloadedCallback,
            Action<CloudServiceProgressEventArgs> fileDownloadingProgressCallback,
            RequestPriority priority)
        {
            // The context carries the target path, both callbacks and the request; it is what the
            // caller gets back for cancelling and what the handlers read from Response.Context.
            var context = new StreamRequestContext<Request, CloudServiceWithDataEventArgs<Stream>>
            {
                LocalPath = savePath,
                RequestFinishedCallback = fileDownloadedCallback,
                RequestProgressCallback = fileDownloadingProgressCallback,
                Request = CreateDownloadRequest(fileUri, priority)
            };
            // CreateFileStream prepares the context's output from savePath before the request is
            // queued, so it is ready before the exchange can start.
            EllemexStorageAdapter.CreateFileStream(savePath, context);
            requestQueue.AddRequest(context.Request);

            // Both handlers are attached before Context is set, because setting Context lets the
            // queue start and parts may then arrive.
            context.Request.Response.OnReady += OnDownloadFileRequestReady;
            context.Request.Response.OnProgressing += OnDownloadFileProgressing;
            // Set last: this signals the event that WaitForContext waits on for at most five
            // seconds.
            context.Request.Response.Context = context;
            return context;
        }

        public void CancelDownloadFile(object context)
        {
            // Only a context returned by DownloadFileAsync passes this cast; an upload context or
            // any other object throws ArgumentException.
            var downloadContext = context as StreamRequestContext<Request, CloudServiceWithDataEventArgs<Stream>>;
            if (downloadContext == null)
            {
                throw new ArgumentException("Unknow type of download context");
            }
            requestQueue.CancelRequest(downloadContext.Request);
        }

        public virtual void CancelUploadFile(object context)
        {
            // The cast matches the context type that QueueUpload returns; anything else throws
            // ArgumentException.
            var uploadContext = context as StreamRequestContext<Request, CloudServiceWithDataEventArgs<ICloudFile>>;
            if (uploadContext == null)
            {
                throw new ArgumentException("Unknow type of upload context");
            }
            requestQueue.CancelRequest(uploadContext.Request);
        }

        /// <summary>
        /// Queues request; handle gets the ready state once, and the handler then detaches.
        /// </summary>
        protected void Queue(Request request, Action<ReadyEventArgs> handle)
        {
            requestQueue.AddRequest(request);
            request.Response.OnReady += OnRequestReady;
            // Context goes last so the handler is already attached when the queue starts the
            // exchange; the callback stored here is what OnRequestReady later invokes.
            request.Response.Context = new CallbackContext<ReadyEventArgs> { Callback = handle };
        }

        /// <summary>
        /// Queues a token request; its token becomes the adapter's. A grant that the server refuses
        /// fails as NotAuthorize, so that the stored grant is dropped.
        /// </summary>
        protected void QueueToken(Request request, Func<TokenResponse> getToken, string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            Queue(request, e =>
            {
                // The token is read only from a succeeded response; a failure sets Token to null,
                // which also clears the status, so a refused grant leaves no token behind.
                var reply = request.Response.IsSucceeded ? getToken() : null;
                // A reply without a refresh token keeps the one passed in, so a refresh does not
                // lose the grant; MakeToken passes null, so only the reply's refresh token is
                // kept.
                Token = reply == null ? null : new DriveToken(reply.AccessToken, reply.TokenType, reply.RefreshToken ?? refreshToken,
                    reply.ExpiresIn, CloudClientKeys.ClientId, CloudClientKeys.ClientSecret);
                // The callback receives Token as it now stands, and isGrant makes a 400 count as
                // NotAuthorize.
                callback?.Invoke(GetCloudEventArgs(request.Response, e, Token, "Get token failed", true));
            });
        }

        /// <summary>
        /// Queues an upload; its progress and the stored file go to the callbacks. The returned
        /// context cancels it.
        /// </summary>
        protected object QueueUpload(Request request, Func<ICloudFile> getFile,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback)
        {
            var context = new StreamRequestContext<Request, CloudServiceWithDataEventArgs<ICloudFile>>
            {
                Request = request,
                RequestFinishedCallback = fileUploadedCallback,
                RequestProgressCallback = fileUploadingProgressCallback
            };
            // Progress is taken from the request's own event, not the response's, and relayed with
            // the same sent, total and latest-size values.
            EventHandler<ProgressEventArgs> onProgressing = (sender, e) =>
                context.RequestProgressCallback?.Invoke(new CloudServiceProgressEventArgs(e.Sended, e.Total, e.LatestSize));
            request.OnProgressing += onProgressing;
            Queue(request, e =>
            {
                // The relay is detached first, so no progress reaches the caller after the
                // finished callback.
                request.OnProgressing -= onProgressing;
                // getFile runs only on success, since a failed response has no stored file to
                // read.
                var file = request.Response.IsSucceeded ? getFile() : null;
                context.RequestFinishedCallback?.Invoke(GetCloudEventArgs(request.Response, e, file, "Upload file failed"));
            });
            // Returned for CancelUploadFile, whose cast expects exactly this type.
            return context;
        }

        /// <summary>
        /// A 401 fails as NotAuthorize, and so does a 400 to a grant (the token endpoint's refusal).
        /// </summary>
        protected CloudServiceWithDataEventArgs<T> GetCloudEventArgs<T>(Response response, ReadyEventArgs readyArgs, T data, string message, bool isGrant = false)
        {
            CloudServiceException exception = null;
            if (!response.IsSucceeded)
            {
                // A set Exception means the exchange itself threw (Response.Fail); it is wrapped
                // with its own message, and no status code is involved.
                if (response.Exception != null)
                {
                    exception = new CloudServiceException(response.Exception, response.Exception.Message, message);
                }
                else
                {
                    // Otherwise the server answered with a failing status; the code is read from
                    // the drive response, so the response must be a DriveBaseResponse.
                    int code = ((DriveBaseResponse)response).Code;
                    // Example: 401 always refuses; 400 refuses only for token requests; a 404 to
                    // GetItemAsync becomes ServerError with the detail "Get file failed error
                    // 404".
                    bool refused = code == (int)HttpStatusCode.Unauthorized || (isGrant && code == (int)HttpStatusCode.BadRequest);
                    // The drive's own message is preferred, and the caller's text is the fallback.
                    exception = new CloudServiceException(refused ? OnlineServiceErrors.NotAuthorize : OnlineServiceErrors.ServerError,
                        GetErrorMessage(response) ?? message, string.Format("{0} error {1}", message, code));
                    // The raw status code is cast to ServerErrors even when it matches no named
                    // value.
                    exception.ServiceError = (ServerErrors)code;
                }
            }
            // Data is passed as given even on failure; the cancellation flag comes from the ready
            // state, separate from IsSucceeded.
            return new CloudServiceWithDataEventArgs<T>(data, response.IsSucceeded, readyArgs.State == ReadyState.Cancelled, exception);
        }

        protected ChildrenParameters ToChildren(IList<ICloudFile> files, IPagingEntry paging)
        {
            // Count and TotalCount both hold only this page's size; NextPagingEntry is derived
            // from the entry the caller has just updated with the next page's position.
            return new ChildrenParameters
            {
                Count = files.Count,
                TotalCount = files.Count,
                Children = files,
                NextPagingEntry = PagingAdapter.Next(paging)
            };
        }

        private void OnRequestReady(object sender, ReadyEventArgs eArgs)
        {
            var response = (Response)sender;
            // Every queued request shares this handler; the cast below holds because Queue stored
            // a CallbackContext in Context.
            response.OnReady -= OnRequestReady;
            ((CallbackContext<ReadyEventArgs>)response.Context).Callback(eArgs);
        }

        private void OnDownloadFileProgressing(object sender, ProgressEventArgs eArgs)
        {
            var response = (Response)sender;
            // Only a non-null part is written, into the context's output with this event's
            // progress values.
            var part = GetPartDataStream(response);
            if (part != null)
            {
                EllemexStorageAdapter.WritePart(part, response.Context as StreamRequestContext<Request, CloudServiceWithDataEventArgs<Stream>>, eArgs);
            }
        }

        private void OnDownloadFileRequestReady(object sender, ReadyEventArgs eArgs)
        {
            var response = (Response)sender;
            var context = (StreamRequestContext<Request, CloudServiceWithDataEventArgs<Stream>>)response.Context;
            response.OnReady -= OnDownloadFileRequestReady;
            response.OnProgressing -= OnDownloadFileProgressing;
            // Any state other than Success, including Cancelled, deletes the partial output.
            if (eArgs.State != ReadyState.Success)
            {
                EllemexStorageAdapter.DeleteFile(context);
            }
            // context.File is passed as the data; Dispose runs only after the callback has
            // returned.
            context.RequestFinishedCallback?.Invoke(GetCloudEventArgs(response, eArgs, context.File, "Download file failed"));
            context.Dispose();
        }
    }

    /// <summary>
    /// The space of a cloud drive. The drives sell no plan of this program, so its purchase flags
    /// answer false.
    /// </summary>
    internal class DriveSubscription : IStorageSubscription
    {
        public long? TotalSpace { get; set; }
        public long? UsedSpace { get; set; }

        public bool IsPaidVersion
        {
            get { return false; }
        }

        public bool IsProFeatureEnable
        {
            get { return false; }
        }

        public bool IsUnlimitedAccount
        {
            get { return false; }
        }
    }
}
