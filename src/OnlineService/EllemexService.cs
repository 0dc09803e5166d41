/*
 * Manages the user's session with the storage service through an IStorageAdapter and keeps the
 * access token and the refresh token in Properties. Authorize or SetToken stores the access token,
 * and IsAuthorized then only means that this token is non-empty. Subscribe has to come next: it
 * exchanges the access token for a refresh token, or refreshes one it already has, then fetches
 * the subscription and reports the result once through Subscribed. Every adapter call is
 * asynchronous, and its results arrive as events.
 */
using System;
using BackItUp.Network.Requesting;
using BackItUp.Network.Common;

namespace BackItUp.OnlineService
{
	internal class EllemexService : IUserService
	{		
		private IStorageAdapter storageAdapter;

		private const string AuthorizeKey = "AuthorizeToken";
		private const string RefreshTokenKey = "RefreshToken";
        private const string errorNotAuthorize = "Not authorized";

        private object userLocker = new object();
        /// <summary>
        /// Starts as an empty object that RequestUserImpl fills in place, so references to User
        /// that callers already hold stay current.
        /// </summary>
        private IStorageUser user = new StorageUser();

		public EllemexService(IStorageAdapter storageAdapter, RequestQueue requestQueue, Properties properties)
		{
			this.storageAdapter = storageAdapter;
			this.RequestQueue = requestQueue;
			this.Properties = properties;
		}

        public RequestQueue RequestQueue { get; private set; }
        public Properties Properties { get; private set; }
        public StorageAuthoization StorageAuthoization { get; private set; }

        #region Authoize/Revoke/Subscribe
        /// <summary>
        /// True whenever a non-empty access token is stored; the server is not asked whether the
        /// token is still valid.
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                return !String.IsNullOrEmpty(this.Properties.LoadProperty(AuthorizeKey));
            }
        }

        /// <summary>
        /// On success the token is stored before Authorized is raised, so handlers already see
        /// IsAuthorized as true. On failure nothing is stored, but Authorized is still raised with
        /// the error.
        /// </summary>
        public void Authorize(string userName, string password)
        {
            storageAdapter.Authorize(userName, password, (e) =>
            {
                if (e.IsSucceeded)
                {
                    Properties.SetProperty(AuthorizeKey, e.Data.Token);
                }

                if (Authorized != null)
                {
                    Authorized(this, e);
                }
            });
        }

        /// <summary>
        /// With no stored token, Revoked is reported at once. Otherwise the revoke request starts,
        /// and both tokens are removed and saved straight away without waiting for the reply.
        /// Revoked is then raised from the callback whatever the outcome.
        /// </summary>
        public void Revoke()
        {
            if (String.IsNullOrEmpty(this.Properties.LoadProperty(AuthorizeKey)))
            {
                this.ReportRevoked();
                return;
            }

            storageAdapter.RevokeToken((e) =>
            {
                this.ReportRevoked();
            });

            this.Properties.RemoveProperty(AuthorizeKey);
            this.Properties.RemoveProperty(RefreshTokenKey);
            this.Properties.Save();
        }

        /// <summary>
        /// Clears StorageAuthoization, then throws NotAuthorize if no access token is stored.
        /// Without a refresh token the access token goes to MakeToken; with one, RefreshToken is
        /// called instead.
        /// </summary>
        public void Subscribe()
        {
            StorageAuthoization = null;

            if (!IsAuthorized)
            {
                throw new CloudServiceException(OnlineServiceErrors.NotAuthorize, errorNotAuthorize, errorNotAuthorize);
            }

            string token = Properties.LoadProperty(AuthorizeKey);
            string refreshToken = Properties.LoadProperty(RefreshTokenKey);
            if (String.IsNullOrEmpty(refreshToken))
            {
                this.storageAdapter.MakeToken(token, (e) =>
                {
                    this.HandleMadeToken(e);
                });
            }
            else
            {
                this.storageAdapter.RefreshToken(refreshToken, (e) =>
                {
                    this.HandleRefreshToken(e);
                });
            }
        }

        /// <summary>
        /// On success the new refresh token is kept and the subscription is fetched, and
        /// HandleSubscription then raises Subscribed. On failure both tokens are removed, which
        /// makes IsAuthorized false, and Subscribed is raised with the error.
        /// </summary>
        private void HandleMadeToken(CloudServiceWithDataEventArgs<IToken> e)
        {
            if (e.IsSucceeded)
            {
                this.Properties.SetProperty(RefreshTokenKey, e.Data.RefreshToken);
            }
            else
            {
                this.Properties.RemoveProperty(AuthorizeKey);
                this.Properties.RemoveProperty(RefreshTokenKey);
            }

            if (e.IsSucceeded)
            {
                this.storageAdapter.GetStorageSubscriptionAsync(this.HandleSubscription);
            }
            else if (this.Subscribed != null)
            {
                this.Subscribed(this, e);
            }
        }

        /// <summary>
        /// Only a NotAuthorize failure drops the refresh token, so the next Subscribe falls back to
        /// MakeToken; other failures keep it for a retry. Unlike HandleMadeToken, the access token
        /// is kept in every case.
        /// </summary>
        private void HandleRefreshToken(CloudServiceWithDataEventArgs<IToken> e)
        {
            if (!e.IsSucceeded && e.Exception.ErrorCode == OnlineServiceErrors.NotAuthorize)
            {
                this.Properties.RemoveProperty(RefreshTokenKey);
            }

            if (e.IsSucceeded)
            {
                this.storageAdapter.GetStorageSubscriptionAsync(this.HandleSubscription);
            }
            else if (this.Subscribed != null)
            {
                this.Subscribed(this, e);
            }
        }

        /// <summary>
        /// Assigns Data whether or not the request succeeded, then raises Subscribed.
        /// </summary>
        private void HandleSubscription(CloudServiceWithDataEventArgs<IStorageSubscription> eArgs)
        {
            Subscription = eArgs.Data;

            if (this.Subscribed != null)
            {
                this.Subscribed(this, eArgs);
            }
        }

        /// <summary>
        /// Stores a token obtained elsewhere and raises Authorized as a success without contacting
        /// the server; the refresh token is left as it is.
        /// </summary>
        public void SetToken(string token)
        {
            if (String.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token can not be null");
            }

            this.Properties.SetProperty(EllemexService.AuthorizeKey, token);

            if (this.Authorized != null)
            {
                var eArgs = new CloudServiceEventArgs(true, false, null);
                this.Authorized(this, eArgs);
            }
        }

        /// <summary>
        /// Drops everything up to and including the first CloudConst.TokenType text, then trims.
        /// For example, the type text followed by " abc " becomes "abc"; a token without that text
        /// is stored unchanged. Raises no event.
        /// </summary>
        public void MigrateToken(string token)
        {
            if (String.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token can not be null");
            }

            int index = token.IndexOf(CloudConst.TokenType);
            if (index != -1)
            {
                token = token.Substring(index + CloudConst.TokenType.Length).Trim();
            }

            this.Properties.SetProperty(EllemexService.AuthorizeKey, token);
        }

        public void CheckMaintanceMode()
        {
            this.storageAdapter.CheckMaintanceMode((e) =>
            {
                if (MaintanceModeChecked != null)
                {
                    MaintanceModeChecked(this, e);
                }
            });
        }

        public event EventHandler<CloudServiceEventArgs> Authorized;

        public event EventHandler<CloudServiceEventArgs> Revoked;

        public event EventHandler<CloudServiceEventArgs> Subscribed;

		public event EventHandler<CloudServiceWithDataEventArgs<MaintanceMode>> MaintanceModeChecked;

        private void ReportRevoked()
        {
            if (this.Revoked != null)
            {
                var args = new CloudServiceEventArgs(true, false, null);
                this.Revoked(this, args);
            }
        }
        #endregion

		#region User/Subscription

		public IStorageUser User
		{
			get
			{
				return user;
			}

			private set
			{
				user = value;
			}
		}

		public IStorageSubscription Subscription
		{
			get;
			private set;
		}

		public event EventHandler<CloudServiceEventArgs> UserReady;
		public event EventHandler<CloudServiceEventArgs> TOSAccepted;
		public event EventHandler<CloudServiceEventArgs> AllPlansReady;
		public event EventHandler<CloudServiceEventArgs> SubscriptionsReady;
		public event EventHandler<CloudServiceEventArgs> SubscriptionUpgraded;
		public event EventHandler<CloudServiceEventArgs> SubscriptionUpgradeCancelled;
		public event EventHandler<CloudServiceEventArgs> UpgradePricesReady;

		/// <summary>
		/// Passes false for useCache.
		/// </summary>
		public void RequestUser()
		{
			RequestUserImpl(false);
		}

		/// <summary>
		/// Subscription is updated only when a SubscriptionsReady handler is attached; with no
		/// handler, the fetched data is discarded.
		/// </summary>
		public void RequestSubscriptions()
		{
			this.storageAdapter.RefreshStorageSubscriptionAsync((e) =>
			{
				if (SubscriptionsReady != null)
				{
					Subscription = e.Data;
					SubscriptionsReady(this, e);
				}
			});
		}

		public void AcceptTOS(string email, DateTime date)
		{
			this.storageAdapter.AcceptTOS(email, date, (e) =>
			{
				if (this.TOSAccepted != null)
					this.TOSAccepted(this, e);
			});
		}
		#endregion
		/// <summary>
		/// Throws with InternalError, not NotAuthorize, when no token is stored. On success with a
		/// non-null user, the display name, first name, last name and email are copied into the
		/// existing User. UserReady is raised in every case.
		/// </summary>
		public void RequestUserImpl(bool useCache)
        {
            if (!IsAuthorized)
            {
                throw new CloudServiceException(OnlineServiceErrors.InternalError, CloudConst.ErrorUserNotAuthorize, CloudConst.ErrorUserNotAuthorize);
            }

            storageAdapter.GetUserInfoAsync(useCache, (e) =>
            {
                if (e.IsSucceeded)
                {
					IStorageUser receivedUser = e.Data;

                    if (receivedUser != null)
                    {
						this.User.Displayname = receivedUser.Displayname;
						this.User.Firstname = receivedUser.Firstname;
						this.User.Email = receivedUser.Email;
						this.User.Lastname = receivedUser.Lastname;
                    }
                }

                if (this.UserReady != null)
                {
                    UserReady(this, e);
                }

            });
        }
    }
}
