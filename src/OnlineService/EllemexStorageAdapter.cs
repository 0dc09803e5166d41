/*
 * Connects the Ellemex storage service to the IStorageAdapter contract. Most public operations
 * build a request, put it on the shared RequestQueue, attach an OnReady handler plus a context
 * holding the caller's callback, and return at once. When a response arrives, its handler unhooks
 * itself, turns server FileItems into CloudFile or CloudFolder objects, builds any failure into a
 * CloudServiceException through GetExceptionFromResponse, and invokes the callback. MakeToken
 * stores the access string that the revoke, user and subscription requests send. Downloads and
 * uploads keep their stream and callbacks in a StreamRequestContext, which is also returned as the
 * cancellation handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BackItUp.Network;
using BackItUp.Network.Common;
using BackItUp.Network.Requesting;
using BackItUp.Network.Requesting.Ellemex;
using BackItUp.Network.Requesting.EllemexStorage;
using BackItUp.NLogger;
using Utilities.Common;

namespace BackItUp.OnlineService
{
    internal class EllemexStorageAdapter : IStorageAdapter
    {
        #region Variables
        /// <summary>
        /// Every request the adapter builds goes through this queue; the same queue is used to
        /// cancel downloads and uploads.
        /// </summary>
        private RequestQueue requestQueue;
        /// <summary>
        /// Access string built by MakeToken, either the code as given or the code with the token
        /// type prefixed. Revoke, user and subscription requests send it, and OnRevokeReady clears
        /// it. Authorize does not set it.
        /// </summary>
        private string accessToken;
        /// <summary>
        /// Typed token behind the Token property, set through SetToken. GetStorageSubscriptionAsync
        /// reads its StorageAuth, and OnRefreshedStorageSubscription writes fresh subscriptions
        /// into it.
        /// </summary>
        private EllemexStorageToken token;
        #endregion

        #region Code for IStorageAdapter

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reqQueue"></param>
        public EllemexStorageAdapter(RequestQueue reqQueue)
        {
            // The queue is shared, so requests from this adapter are scheduled and cancelled
            // together with whatever else the queue holds.
            requestQueue = reqQueue;
            // Paging entries passed to GetChildrenAsync must be EllemexStoragePagingEntry, the
            // type this paging adapter works with.
            PagingAdapter = new EllemexStoragePagingAdapter();
            // Overwrite is the only feature this adapter advertises.
            Features = CloudFeatures.Overwrite;
        }

        /// <summary>
        /// Gets the online storage provider associated with this adapter.
        /// </summary>
        public CloudStorageProvider Provider
        {
            // Fixed value: the adapter reports the same provider whatever token it holds.
            get { return CloudStorageProvider.EllemexStorage; }
        }

        /// <summary>
        /// Gets the PagingAdapter associated with this online storage adapter.
        /// </summary>
        public IPagingAdapter PagingAdapter { get; private set; }

        /// <summary>
        /// Gets the cloud ID of the root location.
        /// </summary>
        public string RootId
        {
            // A single backslash identifies the root. GetRootFolderAsync gives the synthesized
            // root folder this id, and FindChildAsync drops the parent condition for it.
            get { return @"\"; }
        }

        /// <summary>
        /// Gets the token.
        /// </summary>
        public IToken Token
        {
            // Returns the typed field as IToken; it is null until a token has been made or
            // authorized.
            get => token;
            // Setting the property goes through SetToken, so the shared host info changes with
            // every assignment, including assignments of null.
            set => SetToken(value);
        }

        /// <summary>
        /// Gets or private sets the adapter features
        /// </summary>
        public CloudFeatures Features { get; private set; }


        /// <summary>
        /// Keeps the typed token and the global PogoStatus host info in step; handlers assign Token
        /// rather than the field so this always runs.
        /// </summary>
        private void SetToken(IToken newToken)
        {
            // Any token that is not an EllemexStorageToken is stored as null, and the host info is
            // cleared.
            token = newToken as EllemexStorageToken;
            if (token != null)
            {
                // Sends the token type, token value and API host of the new token to the
                // process-wide status object.
                PogoStatus.Instance.UpdateHostInfo(token.TokenType, token.Token, token.ApiHost);
            }
            else
            {
                PogoStatus.Instance.UpdateHostInfo(null, null, null);
            }
        }

        /// <summary>
        /// This function will send the authorize request to Ellemex storage server.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="callback"></param>
        public void Authorize(string userName, string password, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // The credentials go into the request; the resulting token comes back through
            // OnAuthorizeReady.
            var request = new AuthorizeRequest(userName, password);

            // The handler and context are attached to the response object after queuing;
            // OnAuthorizeReady reads the callback from that context.
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnAuthorizeReady;
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<IToken>>
            {
                Callback = callback
            };
        }

        /// <summary>
        /// This function will send the subscribe request to Ellemex storage server.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="callback"></param>
        public void MakeToken(string code, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // Rejects a missing code before the prefix check below, which would otherwise call
            // StartsWith on null.
            DiagnoseHelper.CheckArgument(code, "code");

            string accessToken = code;
            // Adds the token type prefix once. A code that already begins with
            // CloudConst.TokenType is used unchanged; any other code becomes the type, a space,
            // then the code.
            if (!accessToken.StartsWith(CloudConst.TokenType))
            {
                accessToken = string.Format("{0} {1}", CloudConst.TokenType, code);
            }
            // The prefixed form is stored for later revoke, user and subscription requests, even
            // before the server has accepted it.
            this.accessToken = accessToken;

            var request = new SubscribeRequest(accessToken);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnMadeToken;
            // CustomData keeps the raw code, not the prefixed one, and OnMadeToken passes it as
            // the first argument of the new EllemexStorageToken.
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<IToken>>
            {
                CustomData = code,
                Callback = callback,
            };
        }

        /// <summary>
        /// This function will send the subscribe request to Ellemex storage server.
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <param name="callback"></param>
        public void RefreshToken(string refreshToken, Action<CloudServiceWithDataEventArgs<IToken>> callback)
        {
            // The refresh string is validated here, and MakeToken checks it again; both paths then
            // behave identically.
            DiagnoseHelper.CheckArgument(refreshToken, "refreshToken");

            //Note: For EllemexStorage, there is no refresh token. Use same make token way.
            MakeToken(refreshToken, callback);
        }

        /// <summary>
        /// This function will send revoke request to Ellemex storage server.
        /// </summary>
        /// <param name="callback"></param>
        public void RevokeToken(Action<CloudServiceEventArgs> callback)
        {
            // Sends whatever accessToken currently holds, which is only set by MakeToken or
            // RefreshToken.
            var request = new RevokeRequest(accessToken);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnRevokeReady;
            request.Response.Context = new CallbackContext<CloudServiceEventArgs>
            {
                Callback = callback,
            };
        }

        /// <summary>
        /// This function will send get user request to Ellemex storage server.
        /// </summary>
        /// <param name="useCache">Currently, we don't support no cache. It will always to server to get the info.</param>
        /// <param name="callback"></param>
        public void GetUserInfoAsync(bool useCache, Action<CloudServiceWithDataEventArgs<IStorageUser>> callback)
        {
            // The request carries the stored access string; useCache plays no part in building it.
            var request = new GetUserRequest(accessToken);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnGotUserInfo;
            // The callback receives response.User even when the request fails, together with the
            // exception built from the response.
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<IStorageUser>>
            {
                Callback = callback,
            };
        }

        /// <summary>
        /// Answers synchronously from the stored token and queues no request, so the callback runs
        /// on the caller's thread before this method returns.
        /// </summary>
        public void GetStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback)
        {
            CloudServiceWithDataEventArgs<IStorageSubscription> args = null;
            if (token != null)
            {
                // Only the first subscription is reported. A token made by Authorize has no
                // StorageAuth, so it ends in the "No subscription" branch below.
                var subscription = token.StorageAuth != null ? token.StorageAuth.Subscriptions.FirstOrDefault() : null;
                if (subscription != null)
                {
                    // Success flag true and cancelled flag false, with no exception.
                    args = new CloudServiceWithDataEventArgs<IStorageSubscription>(subscription, true, false, null);
                }
                else
                {
                    args = new CloudServiceWithDataEventArgs<IStorageSubscription>(null, false, false, new CloudServiceException(OnlineServiceErrors.InternalError, "No subscription", "No subscription"));
                }
            }
            else
            {
                // Without a token the callback still runs, with failure and an InternalError
                // exception instead of data.
                args = new CloudServiceWithDataEventArgs<IStorageSubscription>(null, false, false, new CloudServiceException(OnlineServiceErrors.InternalError, "Token is empty", "Token is empty"));
            }
            if (callback != null)
            {
                callback.Invoke(args);
            }
        }

        public void RefreshStorageSubscriptionAsync(Action<CloudServiceWithDataEventArgs<IStorageSubscription>> callback)
        {
            // Fetches subscriptions from the server; OnRefreshedStorageSubscription copies the
            // result into the stored token so later GetStorageSubscriptionAsync calls see it.
            var request = new GetSubscriptionsRequest(accessToken);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnRefreshedStorageSubscription;
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<IStorageSubscription>>
            {
                Callback = callback,
            };
        }

        /// <summary>
        /// EllemexStorage set "\" as root ID
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="priority"></param>
        public void GetRootFolderAsync(Action<CloudServiceWithDataEventArgs<ICloudFolder>> callback, RequestPriority priority)
        {
            // No request is queued: the root folder is built locally and handed to the callback at
            // once.
            var folder = new CloudFolder(this);
            folder.Name = folder.Title = "Root";
            // Both IsDir and IsRoot are set, and the id matches RootId, so later child listings of
            // this folder ask for the backslash id.
            folder.IsDir = folder.IsRoot = true;
            folder.CloudId = RootId;

            if (callback != null)
            {
                callback.Invoke(new CloudServiceWithDataEventArgs<ICloudFolder>(folder, true, false, null));
            }
        }

        /// <summary>
        /// For EllemexStorage, using cloudId as folderId.
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="paging"></param>
        /// <param name="callback"></param>
        /// <param name="priority"></param>
        public void GetChildrenAsync(string folderId, IPagingEntry paging, Action<CloudServiceWithDataEventArgs<ChildrenParameters>> callback, RequestPriority priority)
        {
            // Offset, page size, sort order, hidden-item flag and filter all come from this entry.
            var pagingEntry = paging as EllemexStoragePagingEntry;
            // Paging must be an EllemexStoragePagingEntry; any other type is treated as missing.
            DiagnoseHelper.CheckArgument(pagingEntry, "paging is null");
            // folderId is passed as given, so the root is listed by asking for the backslash id
            // itself.
            var request = ListItemRequest.CreateListDirectoryRequest(folderId, pagingEntry.Offset, pagingEntry.MaxCount, pagingEntry.SortBy, pagingEntry.IsShowHidden, pagingEntry.Filter, priority);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnChildrenReady;
            // The same paging object is stored as CustomData; OnChildrenReady writes the server's
            // offset, count and total back into it.
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<ChildrenParameters>>
            {
                CustomData = paging,
                Callback = callback,
            };
        }

        /// <summary>
        /// Query the file by the giving name in the folder.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentId"></param>
        /// <param name="callback"></param>
        /// <param name="priority"></param>
        public void FindChildAsync(string name, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // The query is built as text. For name "a b.txt" under parent "42" it becomes
            // parentid="42" and name="a%20b.txt".
            StringBuilder query = new StringBuilder();
            // With a null, empty or root parent id, no parent condition is added, and the search
            // matches on name alone.
            if (!string.IsNullOrEmpty(parentId) && !CloudIdHelper.IsEllemexStorageRootId(parentId))
            {
                query.AppendFormat(@"parentid=""{0}"" and ", parentId);
            }
            // Only the name is URI-escaped; the parent id is inserted into the query as it is.
            query.AppendFormat(@"name=""{0}""", Uri.EscapeDataString(name));

            // Asks for at most one result from offset 0, sorted by name ascending; OnChildFound
            // uses only the first result returned.
            var request = new SearchItemsRequest(query.ToString(), 0, 1, SortBy.Name_Asce, false, priority);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnChildFound;
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<ICloudFile>>
            {
                Callback = callback,
            };
        }

        /// <summary>
        /// For Ellemex storage, we get the item by its cloud ID.
        /// </summary>
        /// <param name="cloudId"></param> The file id in the query
        /// <param name="parentId"></param> One of ancestors of the query file
        /// <param name="callback"></param> Callback function
        /// <param name="priority"></param> Indicate the priority
        public void GetChildAsync(string cloudId, string parentId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // The lookup uses only cloudId, so the result depends on the item's id alone.
            var request = new GetItemRequest(cloudId, priority);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnChildGot;
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<ICloudFile>>
            {
                Callback = callback,
            };
        }

        /// <summary>
        /// Create a file or folder under the specified parent.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="parentId"></param>
        /// <param name="callback"></param>
        /// <param name="priority"></param>
        public void CreateChildAsync(IUploadFile file, string parentId, Action<CloudServiceWithDataEventArgs<ICreateResult>> callback, RequestPriority priority)
        {
            LogHelper.OnlineLogger.Debug("Create " + file.Name);
            // DateTimeOffset built from a DateTime takes its offset from the DateTime's Kind: zero
            // for Utc, the local zone's offset otherwise.
            var ctime = new DateTimeOffset(file.CreationTime);
            var mtime = new DateTimeOffset(file.ModificationTime);
            // The same request type serves files and folders; file.IsDir tells the server which
            // one to create, and file.Size gives the declared length.
            var request = new CreateItemRequest(parentId, file.Name, file.IsDir, ctime, mtime, file.Size, priority);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnChildCreated;
            // The upload file is kept as CustomData so OnChildCreated can attach its original
            // stream to the created item.
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<ICreateResult>>
            {
                CustomData = file,
                Callback = callback,
            };
        }

        /// <summary>
        /// Uses in get folder like.
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="callback"></param>
        /// <param name="priority"></param>
        public void GetItemAsync(string cloudId, Action<CloudServiceWithDataEventArgs<ICloudFile>> callback, RequestPriority priority)
        {
            // An empty id is rejected like a null one, so callers get the exception synchronously
            // instead of a failed callback.
            if (string.IsNullOrEmpty(cloudId))
            {
                throw new ArgumentNullException("cloudId");
            }
            // Same request as GetChildAsync; only the handler, OnItemGot, and its failure message
            // differ.
            var request = new GetItemRequest(cloudId, priority);
            requestQueue.AddRequest(request);

            request.Response.OnReady += OnItemGot;
            request.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<ICloudFile>>
            {
                Callback = callback,
            };
        }

        /// <summary>
        /// Download the file from the given URI.
        /// </summary>
        /// <param name="fileUri"></param>
        /// <param name="fileId"></param>
        /// <param name="savePath"></param>
        /// <param name="fileDownloadedCallback"></param>
        /// <param name="fileDownloadingProgressCallback"></param>
        /// <param name="priority"></param>
        public object DownloadFileAsync(string fileUri, string fileId, string savePath, IEnumerable<string> headers,
            Action<CloudServiceWithDataEventArgs<Stream>> fileDownloadedCallback,
            Action<CloudServiceProgressEventArgs> fileDownloadingProgressCallback,
            RequestPriority priority)
        {
            // The context owns the target stream and both callbacks; it is also the object
            // returned to the caller for cancellation.
            var context = new StreamRequestContext<DownloadItemRequest, CloudServiceWithDataEventArgs<Stream>>
            {
                LocalPath = savePath,
                RequestFinishedCallback = fileDownloadedCallback,
                RequestProgressCallback = fileDownloadingProgressCallback
            };
            // The target stream is created before the request is queued. A null or empty savePath
            // gives an in-memory stream, and any other path gives a file stream.
            CreateFileStream(savePath, context);

            // The header-taking constructor is used only when at least one header is supplied; a
            // null or empty list uses the plain overload.
            if (headers != null && headers.Any())
            {
                context.Request = new DownloadItemRequest(fileUri, headers, priority);
            }
            else
            {
                context.Request = new DownloadItemRequest(fileUri, priority);
            }

            requestQueue.AddRequest(context.Request);

            context.Request.Response.OnReady += OnDownloadFileRequestReady;
            // Progress here comes from the response object and writes each received part into the
            // target stream. Uploads instead take progress from the request.
            context.Request.Response.OnProgressing += OnDownloadFileProgressing;
            context.Request.Response.Context = context;
            // Callers pass this same object to CancelDownloadFile.
            return context;
        }

        /// <summary>
        /// Cancel the download.
        /// </summary>
        /// <param name="context"></param>
        public void CancelDownloadFile(object context)
        {
            // Only the object returned by DownloadFileAsync passes this cast.
            var downloadContext = context as StreamRequestContext<DownloadItemRequest, CloudServiceWithDataEventArgs<Stream>>;
            if (downloadContext != null)
            {
                // Cancellation goes through the shared queue and does not touch the target stream
                // here.
                requestQueue.CancelRequest(downloadContext.Request);
            }
            else
            {
                throw new ArgumentException("Unknow type of download context");
            }
        }

        /// <summary>
        /// This function will upload the file to EllemexStorage server. For EllemexStorage
        /// the uploadparameter.cloudfile will be a empty file with tag overwrite.
        /// This is the complex mode that will create a empty file first, then upload the content.
        /// </summary>
        /// <param name="uploadParameter"></param>
        /// <param name="fileUploadedCallback"></param>
        /// <param name="fileUploadingProgressCallback"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public object UploadFileAsync(IUploadParameter uploadParameter,
            Action<CloudServiceWithDataEventArgs<ICloudFile>> fileUploadedCallback,
            Action<CloudServiceProgressEventArgs> fileUploadingProgressCallback,
            RequestPriority priority)
        {
            // The downcast runs before the check, so a parameter of another type reaches the check
            // as null.
            var param = uploadParameter as EllemexStorageUploadParameter;
            // Only EllemexStorageUploadParameter is accepted; it supplies the upload URL, headers
            // and content.
            DiagnoseHelper.CheckArgument(param, "uploadParameter");

            // The cloud file from the parameter is stored here and handed back unchanged in the
            // finished callback.
            var context = new StreamRequestContext<UploadItemRequest, CloudServiceWithDataEventArgs<ICloudFile>>
            {
                RequestFinishedCallback = fileUploadedCallback,
                RequestProgressCallback = fileUploadingProgressCallback,
                CloudFile = param.CloudFile
            };

            if (param.Headers != null && param.Headers.Any())
            {
                // new Uri throws for a null or malformed FileUri before anything is queued.
                // Headers are passed only when the list is non-empty.
                context.Request = new UploadItemRequest(new Uri(param.FileUri), param.Headers, param.File, priority);
            }
            else
            {
                context.Request = new UploadItemRequest(new Uri(param.FileUri), param.File, priority);
            }

            requestQueue.AddRequest(context.Request);

            // Upload progress is raised by the request, not the response, so
            // OnUploadFileProgressing reaches the context through request.Response.
            context.Request.OnProgressing += OnUploadFileProgressing;
            context.Request.Response.OnReady += OnUploadFileReady;
            context.Request.Response.Context = context;
            return context;
        }

        /// <summary>
        /// Cancel the upload.
        /// </summary>
        /// <param name="context"></param>
        public void CancelUploadFile(object context)
        {
            // Only the object returned by UploadFileAsync passes this cast.
            var uploadContext = context as StreamRequestContext<UploadItemRequest, CloudServiceWithDataEventArgs<ICloudFile>>;
            if (uploadContext != null)
            {
                requestQueue.CancelRequest(uploadContext.Request);
            }
            else
            {
                throw new ArgumentException("Unknow type of upload context");
            }
        }

        /// <summary>
        /// Send maintance checking request.
        /// </summary>
        /// <param name="callback"></param>
        public void CheckMaintanceMode(Action<CloudServiceWithDataEventArgs<MaintanceMode>> callback)
        {
            // Built with no arguments, so no access string goes with this request.
            var req = new CheckMaintenanceModeRequest();
            requestQueue.AddRequest(req);

            req.Response.OnReady += OnMaintanceModeChecked;
            req.Response.Context = new CallbackContext<CloudServiceWithDataEventArgs<MaintanceMode>>
            {
                Callback = callback
            };
        }

        public void AcceptTOS(string email, DateTime date, Action<CloudServiceEventArgs> callback)
        {
            // Only the email and the acceptance date are given to the request.
            var req = new AcceptTOSRequest(email, date);
            requestQueue.AddRequest(req);
            req.Response.OnReady += OnTOSAccepted;
            req.Response.Context = new CallbackContext<CloudServiceEventArgs>
            {
                Callback = callback
            };
        }
        #endregion

        #region Request Callbacks

        /// <summary>
        /// Completes MakeToken and RefreshToken: builds the full token from the subscribe
        /// response's authorization data.
        /// </summary>
        private void OnMadeToken(object sender, ReadyEventArgs args)
        {
            var response = sender as SubscribeResponse;
            if (response != null)
            {
                // Unhooking right away means this adapter handles each response only once.
                response.OnReady -= OnMadeToken;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<IToken>>;
                if (context != null)
                {
                    // Clearing first means a failed subscription leaves no token behind, and
                    // SetToken clears the host info too.
                    Token = null;
                    if (response.IsSucceeded)
                    {
                        // The token keeps the raw code from CustomData, the returned access token,
                        // its type, the API host and the whole authorization object, which
                        // supplies later subscription lookups.
                        Token = new EllemexStorageToken(context.CustomData as string,
                            response.StorageAuthoization.AccessToken, response.StorageAuthoization.TokenType,
                            response.StorageAuthoization.ApiHost, response.StorageAuthoization);
                    }
                    if (context.Callback != null)
                    {
                        // Token here is the value just set, or null after a failure.
                        CloudServiceWithDataEventArgs<IToken> eArgs = GetCloudEventArgs(response, args, Token, "Subscribe failed");
                        context.Callback.Invoke(eArgs);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown subscribe reponse type");
            }
        }

        /// <summary>
        /// Completes Authorize; the token it builds has only a value and a type.
        /// </summary>
        private void OnAuthorizeReady(object sender, ReadyEventArgs args)
        {
            var response = sender as AuthorizeResponse;
            if (response != null)
            {
                response.OnReady -= OnAuthorizeReady;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<IToken>>;
                if (context != null)
                {
                    // Any earlier token is dropped before the outcome is known.
                    Token = null;
                    if (response.IsSucceeded)
                    {
                        // API host and storage authorization stay null, so SetToken publishes a
                        // null host and GetStorageSubscriptionAsync reports no subscription.
                        Token = new EllemexStorageToken(null, response.Token, response.TokenType, null, null);
                    }
                    if (context.Callback != null)
                    {
                        CloudServiceWithDataEventArgs<IToken> eArgs = GetCloudEventArgs(response, args, Token, "Authorize failed");
                        context.Callback.Invoke(eArgs);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown authorize reponse type");
            }
        }

        /// <summary>
        /// Completes RevokeToken and reports only success or failure, without data.
        /// </summary>
        private void OnRevokeReady(object sender, ReadyEventArgs args)
        {
            // Runs before the response is checked, so the stored access string is cleared whatever
            // the outcome.
            accessToken = null;
            var response = sender as EllemexResponse;
            if (response != null)
            {
                response.OnReady -= OnRevokeReady;
                var context = response.Context as CallbackContext<CloudServiceEventArgs>;
                if (context != null && context.Callback != null)
                {
                    CloudServiceEventArgs eArgs = GetCloudEventArgs(response, args, "Revoke failed");
                    context.Callback.Invoke(eArgs);
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown revoke reponse type");
            }
        }

        /// <summary>
        /// Completes GetUserInfoAsync by passing the response's user object to the callback.
        /// </summary>
        private void OnGotUserInfo(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as GetUserResponse;
            if (response != null)
            {
                response.OnReady -= OnGotUserInfo;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<IStorageUser>>;
                if (context != null)
                {
                    // The user is passed even on failure; the exception and success flag tell the
                    // caller whether to use it.
                    var args = GetCloudEventArgs<IStorageUser>(response, eArgs, response.User, "Get user info failed");
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(args);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown get user reponse type");
            }
        }

        /// <summary>
        /// Completes RefreshStorageSubscriptionAsync and updates the stored token's subscriptions
        /// as a side effect.
        /// </summary>
        private void OnRefreshedStorageSubscription(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as GetSubscriptionsResponse;
            if (response != null)
            {
                response.OnReady -= OnRefreshedStorageSubscription;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<IStorageSubscription>>;
                if (context != null)
                {
                    Subscription sub = null;
                    if (response.IsSucceeded)
                    {
                        // An empty list gives a null subscription that is still reported as
                        // success.
                        sub = response.Subscriptions.FirstOrDefault();
                        if (token != null && token.StorageAuth != null)
                        {
                            // The list replaces the subscriptions held by the token's
                            // authorization object only when both exist, so a token from Authorize
                            // is not updated.
                            token.StorageAuth.Subscriptions = response.Subscriptions;
                        }
                    }
                    // The response's own message becomes the failure message here, instead of a
                    // fixed text.
                    var args = GetCloudEventArgs<IStorageSubscription>(response, eArgs, sub, response.Message);
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(args);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown subscribe reponse type");
            }
        }

        /// <summary>
        /// Completes GetChildrenAsync by converting one page of items and working out the paging
        /// entry for the next page.
        /// </summary>
        private void OnChildrenReady(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as ListItemResponse;
            if (response != null)
            {
                response.OnReady -= OnChildrenReady;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<ChildrenParameters>>;
                if (context != null)
                {
                    ChildrenParameters children = null;
                    // Success is judged by the ready state here, not by response.IsSucceeded.
                    if (eArgs.State == ReadyState.Success)
                    {
                        // Each FileItem becomes a CloudFolder or a CloudFile, depending on its
                        // IsDir flag.
                        var files = response.Files.Select(ConvertFromFileItem).ToArray();
                        children = new ChildrenParameters
                        {
                            Offset = response.Offset,
                            Count = response.Count,
                            TotalCount = response.TotalCount,
                            Children = files,
                        };
                        // This is the entry the caller passed in, now filled with the server's
                        // results.
                        var paging = context.CustomData as EllemexStoragePagingEntry;
                        paging.ResultOffset = response.Offset;
                        paging.ResultCount = response.Count;
                        paging.ResultTotal = response.TotalCount;
                        // The paging adapter builds the next entry from these result values, and
                        // the caller gets it with this page.
                        children.NextPagingEntry = PagingAdapter.Next(paging);
                    }
                    // On failure children stays null, so the callback gets no page and no next
                    // entry.
                    CloudServiceWithDataEventArgs<ChildrenParameters> eventArgs = GetCloudEventArgs(response, eArgs, children, "Get children failed");
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(eventArgs);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown list children reponse type");
            }
        }

        /// <summary>
        /// Completes FindChildAsync by returning the first search hit.
        /// </summary>
        private void OnChildFound(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as SearchItemsResponse;
            if (response != null)
            {
                response.OnReady -= OnChildFound;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<ICloudFile>>;
                if (context != null)
                {
                    CloudFile file = null;
                    // No match gives null data. The reported success still follows the response,
                    // so "not found" is not an error here.
                    if (eArgs.State == ReadyState.Success && response.Files != null && response.Files.Any())
                    {
                        file = ConvertFromFileItem(response.Files.FirstOrDefault());
                    }
                    CloudServiceWithDataEventArgs<ICloudFile> eventArgs = GetCloudEventArgs<ICloudFile>(response, eArgs, file, "Find file failed");
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(eventArgs);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown search item reponse type");
            }
        }

        /// <summary>
        /// Completes GetChildAsync by converting the fetched item.
        /// </summary>
        private void OnChildGot(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as GetItemResponse;
            if (response != null)
            {
                response.OnReady -= OnChildGot;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<ICloudFile>>;
                if (context != null)
                {
                    CloudFile file = null;
                    if (eArgs.State == ReadyState.Success && response.File != null)
                    {
                        file = ConvertFromFileItem(response.File);
                    }
                    CloudServiceWithDataEventArgs<ICloudFile> eventArgs = GetCloudEventArgs<ICloudFile>(response, eArgs, file, "Get file failed");
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(eventArgs);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown get item reponse type");
            }
        }

        /// <summary>
        /// Completes CreateChildAsync by wrapping the created item in an
        /// EllemexStorageCreateResult.
        /// </summary>
        private void OnChildCreated(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as CreateItemResponse;
            if (response != null)
            {
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<ICreateResult>>;
                if (context != null)
                {
                    // The handler is unhooked inside the context check, after the context cast has
                    // succeeded.
                    response.OnReady -= OnChildCreated;
                    CloudFile file = null;
                    if (eArgs.State == ReadyState.Success && response.File != null)
                    {
                        file = ConvertFromFileItem(response.File);
                        var uploadFile = context.CustomData as IUploadFile;
                        if (uploadFile != null)
                        {
                            // The created item receives the upload file's original stream, so
                            // whoever uploads next can read the content from the result.
                            file.File = uploadFile.OriginalStream;
                        }
                    }
                    // A result object is always built; on failure its CloudFile is null.
                    CloudServiceWithDataEventArgs<ICreateResult> eventArgs = GetCloudEventArgs<ICreateResult>(response, eArgs, new EllemexStorageCreateResult { CloudFile = file }, "Create file failed");
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(eventArgs);
                    }
                }
                else
                {
                    LogHelper.OnlineLogger.Error("CallbackContext is null");
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown create item reponse type");
            }
        }

        /// <summary>
        /// Completes GetItemAsync; it matches OnChildGot except for the failure message.
        /// </summary>
        private void OnItemGot(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as GetItemResponse;
            if (response != null)
            {
                response.OnReady -= OnItemGot;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<ICloudFile>>;
                if (context != null)
                {
                    CloudFile file = null;
                    if (eArgs.State == ReadyState.Success && response.File != null)
                    {
                        file = ConvertFromFileItem(response.File);
                    }
                    CloudServiceWithDataEventArgs<ICloudFile> eventArgs = GetCloudEventArgs<ICloudFile>(response, eArgs, file, "Find descendentfile failed");
                    if (context.Callback != null)
                    {
                        context.Callback.Invoke(eventArgs);
                    }
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Unknown search item reponse type");
            }
        }

        /// <summary>
        /// After receive the download request ready response, we need remove the eventlisting.
        /// Also return the result.
        /// Put in async pool then don't need lock.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eArgs"></param>
        private void OnDownloadFileRequestReady(object sender, ReadyEventArgs eArgs)
        {
            // A direct cast: a sender of another type throws here instead of reaching the log
            // branch.
            var response = (DownloadItemResponse)sender;
            var context = response.Context as StreamRequestContext<DownloadItemRequest, CloudServiceWithDataEventArgs<Stream>>;
            if (response != null)
            {
                // Both download events are unhooked before the result is reported, so no part
                // arrives after completion.
                response.OnReady -= OnDownloadFileRequestReady;
                response.OnProgressing -= OnDownloadFileProgressing;
                if (eArgs.State != ReadyState.Success && context != null)
                {
                    // On failure or cancellation the partial target is disposed and its file
                    // deleted; context.File is then null, and that null is what the callback
                    // receives.
                    DeleteFile(context);
                }
                // On success the data is the target stream itself, positioned after the last
                // written part.
                CloudServiceWithDataEventArgs<Stream> args = GetCloudEventArgs(response, eArgs, context.File, "Download file failed");
                if (context.RequestFinishedCallback != null)
                {
                    context.RequestFinishedCallback.Invoke(args);
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Fatal error: unknown response");
            }
            // The context is disposed after the callback returns.
            context.Dispose();
        }

        /// <summary>
        /// Handles each downloaded part; parts with no data stream are ignored.
        /// </summary>
        private void OnDownloadFileProgressing(object sender, ProgressEventArgs eArgs)
        {
            var response = (DownloadItemResponse)sender;
            if (response != null && response.PartDataStream != null)
            {
                var context = response.Context as StreamRequestContext<DownloadItemRequest, CloudServiceWithDataEventArgs<Stream>>;
                // Parts are appended in the order the events arrive, so the target stream grows in
                // sequence.
                WritePart(response.PartDataStream, context, eArgs);
            }
        }

        /// <summary>
        /// Appends a received part to the download's target stream and reports the progress.
        /// </summary>
        internal static void WritePart<TReq>(Stream partDataStream, StreamRequestContext<TReq, CloudServiceWithDataEventArgs<Stream>> context, ProgressEventArgs eArgs)
            where TReq : Request
        {
            // Once DeleteFile has nulled the stream, later parts are not written and no progress
            // is reported.
            if (context.File != null)
            {
                Exception exception = null;
                try
                {
                    // Rewinds the part so the whole part is copied; the target stream is not
                    // rewound, so each part follows the previous one.
                    partDataStream.Seek(0, SeekOrigin.Begin);
                    partDataStream.CopyTo(context.File);
                }
                catch (Exception ex)
                {
                    // A copy failure is not thrown; it travels to the caller in the progress
                    // arguments.
                    exception = ex;
                    LogHelper.OnlineLogger.WarnFormat("Can't copy to file, error {0}", ex.ToString());
                }
                finally
                {
                    // The part stream is disposed whether or not the copy worked.
                    partDataStream.Dispose();
                }
                if (context.RequestProgressCallback != null)
                {
                    // Sent, total and latest-size figures are taken straight from the network
                    // progress event.
                    context.RequestProgressCallback.Invoke(new CloudServiceProgressEventArgs(eArgs.Sended, eArgs.Total, eArgs.LatestSize, exception));
                }
            }
        }

        /// <summary>
        /// Reports upload progress; failures travel only with the finished callback, so this event
        /// always carries a null exception.
        /// </summary>
        private void OnUploadFileProgressing(object sender, ProgressEventArgs args)
        {
            var request = sender as UploadItemRequest;
            // The request must be the UploadItemRequest that UploadFileAsync subscribed; anything
            // else fails this check.
            DiagnoseHelper.CheckReference(request, "Can not convert to UploadItemRequest");
            // The context hangs off the request's response, where UploadFileAsync stored it.
            var context = request.Response.Context as StreamRequestContext<UploadItemRequest, CloudServiceWithDataEventArgs<ICloudFile>>;
            var eArgs = new CloudServiceProgressEventArgs(args.Sended, args.Total, args.LatestSize, null);

            if (context.RequestProgressCallback != null)
            {
                context.RequestProgressCallback.Invoke(eArgs);
            }
        }

        /// <summary>
        /// Completes an upload by unhooking both events and reporting the stored cloud file.
        /// </summary>
        private void OnUploadFileReady(object sender, ReadyEventArgs eArgs)
        {
            var response = sender as UploadItemResponse;
            if (response != null)
            {
                var context = response.Context as StreamRequestContext<UploadItemRequest, CloudServiceWithDataEventArgs<ICloudFile>>;
                response.OnReady -= OnUploadFileReady;
                // The progress event was attached to the request, so it is removed there.
                context.Request.OnProgressing -= OnUploadFileProgressing;
                // The data returned is the cloud file passed in the upload parameter, not an item
                // parsed from the upload response.
                var args = GetCloudEventArgs(response, eArgs, context.CloudFile, "Upload file failed");
                if (context.RequestFinishedCallback != null)
                {
                    context.RequestFinishedCallback.Invoke(args);
                }
            }
            else
            {
                LogHelper.OnlineLogger.Error("Fatal error: unknown response");
            }
        }

        /// <summary>
        /// Completes CheckMaintanceMode by passing the reported maintenance mode to the callback.
        /// </summary>
        private void OnMaintanceModeChecked(object sender, ReadyEventArgs args)
        {
            var response = sender as CheckMaintenanceModeResponse;
            if (response != null)
            {
                response.OnReady -= OnMaintanceModeChecked;
                var context = response.Context as CallbackContext<CloudServiceWithDataEventArgs<MaintanceMode>>;
                if (context != null && context.Callback != null)
                {
                    // The mode from the response is passed whether or not the request succeeded.
                    CloudServiceWithDataEventArgs<MaintanceMode> eventArgs = GetCloudEventArgs(response, args, response.MaintanceMode, "Get maintance mode failed");
                    context.Callback.Invoke(eventArgs);
                }
            }
        }

        /// <summary>
        /// Completes AcceptTOS with a plain success-or-failure result.
        /// </summary>
        private void OnTOSAccepted(object sender, ReadyEventArgs args)
        {
            var response = sender as AcceptTOSResponse;
            if (response != null)
            {
                response.OnReady -= OnTOSAccepted;
                var context = response.Context as CallbackContext<CloudServiceEventArgs>;
                if (context != null && context.Callback != null)
                {
                    CloudServiceEventArgs eventArgs = GetCloudEventArgs(response, args, "Accept TOS failed");
                    context.Callback.Invoke(eventArgs);
                }
            }
        }
        #endregion

        #region helper function

        /// <summary>
        /// Convert Nerostorage's file item to general CloudFile instance.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private CloudFile ConvertFromFileItem(FileItem item)
        {
            // Null input gives null, so a missing item never raises an exception here.
            if (item == null)
            {
                return null;
            }
            // Folders and files share the same fields but become different types, so callers can
            // tell them apart by type.
            if (item.IsDir)
            {
                return ToCloudFolder(item);
            }
            return ToCloudFile(item);
        }

        /// <summary>
        /// Copies the basic fields every time. The title and the URL set are copied only when the
        /// item has metadata or URLs; otherwise they keep their defaults.
        /// </summary>
        private CloudFile ToCloudFile(FileItem cloudFileItem)
        {
            var cloudFile = new CloudFile(this)
            {
                CloudId = cloudFileItem.FileId,
                ParentId = cloudFileItem.ParentId,
                Name = cloudFileItem.Name,
                IsDir = cloudFileItem.IsDir,
                LinkId = cloudFileItem.LinkId,
                MimeType = cloudFileItem.MimeType,
                Size = cloudFileItem.Size,
                CreationTime = cloudFileItem.CTime.DateTime,
                ModificationTime = cloudFileItem.MTime.DateTime,
            };
            if (cloudFileItem.Metadata != null)
            {
                cloudFile.Title = cloudFileItem.Metadata.Title;
            }
            // All seven URL fields and the request headers come from the same Urls object.
            if (cloudFileItem.Urls != null)
            {
                cloudFile.FileUrl = cloudFileItem.Urls.FileUrl;
                cloudFile.UploadUrl = cloudFileItem.Urls.UploadUrl;
                cloudFile.DownloadUrl = cloudFileItem.Urls.DownloadUrl;
                cloudFile.ThumbnailUrl = cloudFileItem.Urls.ThumbnailUrl;
                cloudFile.PreviewUrl = cloudFileItem.Urls.PreviewUrl;
                cloudFile.StreamUrl = cloudFileItem.Urls.StreamUrl;
                cloudFile.Headers = cloudFileItem.Urls.Headers;
            }
            return cloudFile;
        }

        /// <summary>
        /// Builds a folder from the same fields as ToCloudFile.
        /// </summary>
        private CloudFolder ToCloudFolder(FileItem cloudFileItem)
        {
            var cloudFolder = new CloudFolder(this)
            {
                CloudId = cloudFileItem.FileId,
                ParentId = cloudFileItem.ParentId,
                Name = cloudFileItem.Name,
                IsDir = cloudFileItem.IsDir,
                LinkId = cloudFileItem.LinkId,
                MimeType = cloudFileItem.MimeType,
                Size = cloudFileItem.Size,
                CreationTime = cloudFileItem.CTime.DateTime,
                ModificationTime = cloudFileItem.MTime.DateTime,
            };
            if (cloudFileItem.Metadata != null)
            {
                cloudFolder.Title = cloudFileItem.Metadata.Title;
            }
            if (cloudFileItem.Urls != null)
            {
                cloudFolder.FileUrl = cloudFileItem.Urls.FileUrl;
                cloudFolder.UploadUrl = cloudFileItem.Urls.UploadUrl;
                cloudFolder.DownloadUrl = cloudFileItem.Urls.DownloadUrl;
                cloudFolder.ThumbnailUrl = cloudFileItem.Urls.ThumbnailUrl;
                cloudFolder.PreviewUrl = cloudFileItem.Urls.PreviewUrl;
                cloudFolder.StreamUrl = cloudFileItem.Urls.StreamUrl;
                cloudFolder.Headers = cloudFileItem.Urls.Headers;
            }
            return cloudFolder;
        }

        /// <summary>
        /// Returns null for a successful response. Otherwise the checks run in order: unauthorized,
        /// then a transport exception, then a server error.
        /// </summary>
        public static CloudServiceException GetExceptionFromResponse(EllemexResponse response, string message)
        {
            CloudServiceException exception = null;
            if (!response.IsSucceeded)
            {
                if (response.IsUnauthorized)
                {
                    // Prefers the detail message and falls back to the top-level message, and
                    // marks the error as Unauthorized for callers that check ServiceError.
                    exception = new CloudServiceException(OnlineServiceErrors.NotAuthorize,
                        string.IsNullOrEmpty(response.DetailMessage) ? response.Message : response.DetailMessage, message);
                    exception.ServiceError = ServerErrors.Unauthorized;
                }
                else if (response.Exception != null)
                {
                    // A transport-level exception is wrapped with its own message, and the
                    // caller's text is passed as the third argument.
                    exception = new CloudServiceException(response.Exception, response.Exception.Message, message);
                }
                else
                {
                    // All four response codes are joined into the third argument. Message "Get
                    // file failed", code 404, message "Not Found", detail code 1001 and an empty
                    // detail give "Get file failed error 404-Not Found-1001-".
                    var errorMessage = message + string.Format(" error {0}-{1}-{2}-{3}", response.Code, response.Message,
                        response.DetailCode, response.DetailMessage);
                    exception = new CloudServiceException(OnlineServiceErrors.ServerError,
                        string.IsNullOrEmpty(response.DetailMessage) ? response.Message : response.DetailMessage,
                        errorMessage);
                    // The server's own error code is kept so callers can tell server errors apart.
                    exception.ServiceError = response.ServerErrorCode;
                }
            }
            return exception;
        }

        /// <summary>
        /// Builds results for requests that return no data. The success flag comes from the
        /// response, and the cancelled flag comes from the ready state.
        /// </summary>
        protected CloudServiceEventArgs GetCloudEventArgs(EllemexResponse response, ReadyEventArgs readyArgs, string message)
        {
            CloudServiceException exception = GetExceptionFromResponse(response, message);
            return new CloudServiceEventArgs(response.IsSucceeded, readyArgs.State == ReadyState.Cancelled, exception);
        }

        /// <summary>
        /// Same as the data-less form, but it also carries data, which handlers may supply even
        /// when the request failed.
        /// </summary>
        protected CloudServiceWithDataEventArgs<T> GetCloudEventArgs<T>(EllemexResponse response, ReadyEventArgs readyArgs, T data, string message)
        {
            CloudServiceException exception = GetExceptionFromResponse(response, message);
            return new CloudServiceWithDataEventArgs<T>(data, response.IsSucceeded,
                readyArgs.State == ReadyState.Cancelled, exception);
        }

        /// <summary>
        /// A null or empty path gives a MemoryStream, so the download stays in memory. Any other
        /// path gets a file stream from FileAPI.
        /// </summary>
        internal static void CreateFileStream<TReq>(string localPath, StreamRequestContext<TReq, CloudServiceWithDataEventArgs<Stream>> context)
            where TReq : Request
        {
            if (string.IsNullOrEmpty(localPath))
            {
                context.File = new MemoryStream();
            }
            else
            {
                context.File = FileAPI.CreateFileStream(localPath);
            }
        }

        /// <summary>
        /// Throws away a download's target: the stream is disposed and nulled first, so later
        /// WritePart calls skip it.
        /// </summary>
        internal static void DeleteFile<TReq>(StreamRequestContext<TReq, CloudServiceWithDataEventArgs<Stream>> context)
            where TReq : Request
        {
            if (context.File != null)
            {
                context.File.Dispose();
                context.File = null;
                // Deletes the file only for a path-based download whose file exists; in-memory
                // downloads only lose the stream.
                if (context.LocalPath != null && FileAPI.IsFileExisting(context.LocalPath))
                {
                    try
                    {
                        FileAPI.DeleteFile(context.LocalPath);
                    }
                    catch (Exception ex)
                    {
                        // A failed deletion is logged as a warning and not rethrown, so the result
                        // callback still runs.
                        LogHelper.OnlineLogger.WarnFormat("Can not delete file {0}, error {1}", context.LocalPath, ex.ToString());
                    }
                }
            }
        }
        #endregion
    }
}
