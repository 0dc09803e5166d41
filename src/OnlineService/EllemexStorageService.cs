/*
 * Adapts one storage backend to ICloudService. The constructor picks an adapter for the provider,
 * wraps it in an EllemexService and loads any stored proxy credentials into the request queue.
 * Authorize, Revoke, SubscribeService and CheckMaintanceMode each attach a one-shot handler to the
 * inner service, start the operation, and relay its completion to this class's own event before
 * detaching. The three root-folder properties each fetch the root once under a shared lock and tag
 * it with its usage. Proxy credentials live in the provider's properties file, with the password
 * RSA-encrypted by a key from a named container.
 */
using Alphaleonis.Win32.Filesystem;
using BackItUp.Network.Requesting;
using BackItUp.NLogger;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
namespace BackItUp.OnlineService
{
    class EllemexStorageService : ICloudService, ICloudConfiguration
    {
        /// <summary>
        /// A root is cached after its first successful fetch; null means it has not been fetched
        /// yet or the last fetch returned nothing.
        /// </summary>
        private ICloudFolder backupRoot = null;
        private ICloudFolder restoreRoot = null;
        private ICloudFolder browserRoot = null;
        private IStorageAdapter storageAdapter = null;
        private RequestQueue requestQueue = null;
        private EllemexService ellemexService = null;
        private Properties properties = null;

        /// <summary>
        /// Shared by all three root properties, so only one root fetch runs at a time.
        /// </summary>
        private object serviceLocker = new object();
        private string proxyNameKey = "ProxyUserName";
        private string proxyPasswordKey = "ProxyPassword";
        private string publicKeyKey = "PublicKey";
        public EllemexStorageService(RequestQueue requestQueue, CloudStorageProvider provider, string rootPath = "")
        {
            this.requestQueue = requestQueue;
            // Subscribed first, so proxy prompts raised by any later request on this queue reach
            // OnProxyAuthRequired.
            this.requestQueue.ProxyAuthRequired += OnProxyAuthRequired;
            if (string.IsNullOrEmpty(rootPath))
            {
                // With no root path, Properties skips reading from disk, so no stored proxy
                // credentials or key are found. The file name is the provider name plus ".dat",
                // e.g. "OneDrive.dat".
                this.properties = new Properties(string.Empty, provider.ToString() + ".dat");
            }
            else
            {
                this.properties = new Properties(rootPath, provider.ToString() + ".dat");
            }
            // Runs before the adapter and the inner service are created, so the queue already
            // carries any stored proxy credentials when they get it.
            this.LoadProxyAuthorization();
            
            switch (provider)
            {
                case CloudStorageProvider.EllemexStorage:
                    storageAdapter = new EllemexStorageAdapter(requestQueue);
                    break;
                case CloudStorageProvider.GoogleDrive:
                    storageAdapter = new GoogleDriveAdapter(requestQueue);
                    break;
                case CloudStorageProvider.AmazonDrive:
                    storageAdapter = new AmazonDriveAdapter(requestQueue);
                    break;
                case CloudStorageProvider.OneDrive:
                    storageAdapter = new OneDriveAdapter(requestQueue);
                    break;
                default:
                    //This exception is bad, It should not be ended here, (magic code) also.
                    throw new ArgumentException("Wrong storage provide type");
            }
            // The inner service gets the same queue and the same properties, so it works on the
            // settings that the proxy code here reads and writes.
            ellemexService = new EllemexService(storageAdapter, this.requestQueue, this.properties);
        }

        public bool IsAuthorized
        {
            get
            {
                return ellemexService.IsAuthorized;
            }
        }

        public IUserService UserService
        {
            get
            {
                return ellemexService;
            }
        }

        public void Authorize(string userName, string password)
        {
            // The handler removes itself after one Authorized event, so each call adds one
            // subscription for its own reply.
            ellemexService.Authorized += EllemexService_OnAuthorized;
            ellemexService.Authorize(userName, password);
        }

        public void Revoke()
        {
            ellemexService.Revoked += EllemexService_OnRevoked;
            ellemexService.Revoke();
        }

        public void SubscribeService()
        {
            ellemexService.Subscribed += ellemexService_Subscribed;
            ellemexService.Subscribe();
        }

        public void SetToken(string token)
        {
            // Uses the same relay as Authorize, so the outcome of setting a token is reported
            // through the Authorized event.
            ellemexService.Authorized += EllemexService_OnAuthorized;
            ellemexService.SetToken(token);
        }

        public void MigrateToken(string token)
        {
            ellemexService.MigrateToken(token);
        }
        
        public void CheckMaintanceMode()
        {
            ellemexService.MaintanceModeChecked += ellemexService_MaintanceModeChecked;
            ellemexService.CheckMaintanceMode();
        }

        public ICloudFolder BackupRoot
        {
            get
            {
                // Returns without locking once a root is cached. The check is repeated inside the
                // lock, so two callers racing here do only one fetch.
                if (backupRoot != null)
                {
                    return backupRoot;
                }
                lock (serviceLocker)
                {
                    if (backupRoot == null)
                    {
                        // Blocks until the adapter answers. A null result is not cached, so the
                        // next access tries again.
                        var root = GetRootFolder();
                        if (root != null)
                        {
                            // Each root comes from its own fetch, so the backup, restore and
                            // browser roots are separate objects with their own usage tag.
                            root.CloudUsage = CloudUsage.Backup;
                            backupRoot = root;
                        }
                    }
                    return backupRoot;
                }
            }
        }

        public ICloudFolder RestoreRoot
        {
            get
            {
                if (restoreRoot != null)
                {
                    return restoreRoot;
                }
                lock (serviceLocker)
                {
                    if (restoreRoot == null)
                    {
                        var root = GetRootFolder();
                        if (root != null)
                        {
                            root.CloudUsage = CloudUsage.Restore;
                            restoreRoot = root;
                        }                        
                    }
                    return restoreRoot;
                }
            }
        }

        public ICloudFolder BrowserRoot
        {
            get
            {
                if (browserRoot != null)
                {
                    return browserRoot;
                }
                lock (serviceLocker)
                {
                    if (browserRoot == null)
                    {
                        var root = GetRootFolder();
                        if (root != null)
                        {
                            root.CloudUsage = CloudUsage.Browser;
                            browserRoot = root;
                        }
                    }
                    return browserRoot;
                }
            }
        }
        public CloudFeatures Features
        {
            get
            {
                return storageAdapter.Features;
            }
        }
            
        public event EventHandler<CloudServiceEventArgs> Authorized;

        public event EventHandler<CloudServiceEventArgs> Revoked;

        public event EventHandler<CloudServiceEventArgs> ServiceSubscribed;

        public event EventHandler<CloudServiceWithDataEventArgs<MaintanceMode>> MaintanceModeChecked;

        public event EventHandler<ProxyAuthorizationRequiredEventArgs> ProxyAuthorizationRequired;

        /// <summary>
        /// Raises the public event with the inner service as sender, then removes itself so the
        /// relay fires once per Authorize or SetToken call.
        /// </summary>
        private void EllemexService_OnAuthorized(object sender, CloudServiceEventArgs args)
        {
            if (Authorized != null)
            {
                Authorized(sender, args);
            }
            ellemexService.Authorized -= EllemexService_OnAuthorized;
        }

        private void EllemexService_OnRevoked(object sender, CloudServiceEventArgs args)
        {
            if (Revoked != null)
            {
                Revoked(sender, args);
            }
            ellemexService.Revoked -= EllemexService_OnRevoked;
        }

        /// <summary>
        /// On failure the result is reported at once. On success the user record is requested
        /// first, and ServiceSubscribed waits for UserReady.
        /// </summary>
        private void ellemexService_Subscribed(object sender, CloudServiceEventArgs args)
        {
            if (args.IsSucceeded == false)
            {
                LogHelper.UILogger.Debug("ellemexService_Subscribed IsSucceeded false");
                if (ServiceSubscribed != null)
                {
                    ServiceSubscribed(this, args);
                }
                ellemexService.Subscribed -= ellemexService_Subscribed;
                return;
            }
            ellemexService.UserReady += ellemexService_UserReady;
            // Completes in ellemexService_UserReady, which raises ServiceSubscribed and detaches
            // both handlers.
            ellemexService.RequestUserImpl(true);
        }

        private void ellemexService_UserReady(object sender, CloudServiceEventArgs args)
        {
            if (ServiceSubscribed != null)
            {
                // Passes on the UserReady arguments, not the earlier Subscribed ones.
                ServiceSubscribed(this, args);
            }
            ellemexService.UserReady -= ellemexService_UserReady;
            ellemexService.Subscribed -= ellemexService_Subscribed;
        }

        private void ellemexService_MaintanceModeChecked(object sender, CloudServiceWithDataEventArgs<MaintanceMode> args)
        {
            if (MaintanceModeChecked != null)
            {
                MaintanceModeChecked(this, args);
            }
            ellemexService.MaintanceModeChecked -= ellemexService_MaintanceModeChecked;
        }

        /// <summary>
        /// Listeners fill in the user name and password on args. Only a non-empty pair is
        /// persisted, and nothing is saved when no one listens.
        /// </summary>
        private void OnProxyAuthRequired(object sender, ProxyAuthorizationRequiredEventArgs args)
        {
            if (ProxyAuthorizationRequired != null)
            {
                ProxyAuthorizationRequired(sender, args);
                if (!string.IsNullOrEmpty(args.ProxyUserName) && args.ProxyPassword != null && args.ProxyPassword.Length != 0)
                {
                    this.SaveProxyAuthorization(args.ProxyUserName, args.ProxyPassword);
                }
            }
        }

        internal RequestQueue RequestQueue
        {
            get { return requestQueue; }
        }

        internal Properties Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Reads the stored user name, encrypted password and public key. With no public key
        /// stored, it creates or opens the RSA key in the named container, stores only the public
        /// part and returns without setting proxy auth. Otherwise it decodes the hex password,
        /// decrypts it with the container's private key and hands the user name and password to the
        /// request queue. Crypto failures are logged and leave the queue without proxy credentials.
        /// </summary>
        private void LoadProxyAuthorization()
        {
            LogHelper.OnlineLogger.Debug("Loading proxy authorization");
            string proxyUserName = this.properties.LoadProperty(this.proxyNameKey);
            string proxyPassword = this.properties.LoadProperty(this.proxyPasswordKey);
            string publicKeyXml = this.properties.LoadProperty(this.publicKeyKey);
            try
            {
                if (publicKeyXml == null)
                {
                    var cspParams = new CspParameters();
                    cspParams.KeyContainerName = "OnlineService Containter";
                    // A named key container keeps the RSA key pair persisted between runs, so this
                    // name finds the same private key that Decrypt needs later.
                    using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams))
                    {
                        // false exports only the public key; the private part stays in the
                        // container.
                        publicKeyXml = rsaProvider.ToXmlString(false);
                    }
                    this.properties.SetProperty(this.publicKeyKey, publicKeyXml);
                    return;
                }
                if (!String.IsNullOrEmpty(proxyPassword))
                {
                    var cspParams = new CspParameters();
                    cspParams.KeyContainerName = "OnlineService Containter";
                    using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParams))
                    {
                        // The password is stored as two hex digits per byte, so the array is half
                        // the string length: e.g. "0AFF" becomes the bytes 0x0A and 0xFF.
                        byte[] encryptedBytes = new byte[proxyPassword.Length / 2];
                        for (int i = 0; i < proxyPassword.Length; i += 2)
                        {
                            encryptedBytes[i / 2] = byte.Parse(proxyPassword.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                        }

                        // The false argument selects PKCS#1 v1.5 padding, which must match Encrypt
                        // in SaveProxyAuthorization. If the container's key differs, the
                        // CryptographicException is logged below and no proxy auth is set.
                        byte[] decryptedBytes = rsaProvider.Decrypt(encryptedBytes, false);
                        var passwordChars = Encoding.UTF8.GetChars(decryptedBytes);
                        var securePassword = new SecureString();
                        foreach (char passwordChar in passwordChars)
                        {
                            securePassword.AppendChar(passwordChar);
                        }

                        this.requestQueue.SetProxyAuth(proxyUserName, securePassword);
                    }
                }
            }
            catch (CryptographicException cryptEx)
            {
                LogHelper.OnlineLogger.Error(cryptEx.ToString());
            }
        }

        /// <summary>
        /// Encrypts with the public key XML that LoadProxyAuthorization stored, so nothing is saved
        /// until that key exists. Decryption later uses the private key in the container.
        /// </summary>
        private void SaveProxyAuthorization(string userName, SecureString password)
        {
            LogHelper.OnlineLogger.Debug("Saving proxy authorization");
            string publicKeyXml = this.properties.LoadProperty(this.publicKeyKey);
            if (publicKeyXml == null)
            {
                LogHelper.OnlineLogger.Error("Public key of proxy is null, I can't save proxy user name and password");
                return;
            }
            try
            {
                using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
                {
                    // Importing the XML replaces this provider's own key, so Encrypt uses the
                    // stored public key.
                    rsaProvider.FromXmlString(publicKeyXml);
                    byte[] unencryptedBytes = Encoding.UTF8.GetBytes(ExtractPassword(password));
                    byte[] encryptedBytes = rsaProvider.Encrypt(unencryptedBytes, false);
                    // Each byte becomes two upper-case hex digits, the form that
                    // LoadProxyAuthorization parses back.
                    string encryptedPassword = string.Join("", encryptedBytes.Select(b => b.ToString("X2")));

                    // These values are held in memory only until SaveData writes the properties
                    // file.
                    this.properties.SetProperty(this.proxyNameKey, userName);
                    this.properties.SetProperty(this.proxyPasswordKey, encryptedPassword);
                }
            }
            catch (EncoderFallbackException encEx)
            {
                LogHelper.OnlineLogger.Error(encEx.ToString());
            }
            catch (CryptographicException cryptEx)
            {
                LogHelper.OnlineLogger.Error(cryptEx.ToString());
            }
        }

        /// <summary>Creates a string object with the contents of a SecureString.</summary>
        /// <param name="password">A SecureString object that contains the password.</param>
        /// <returns>A standard String containing the password.</returns>
        public string ExtractPassword(SecureString password)
        {
            // Copies the secure string into an unmanaged BSTR and reads it into a managed string,
            // then zeroes and frees the BSTR.
            IntPtr bstr = Marshal.SecureStringToBSTR(password);
            string passwordStr = Marshal.PtrToStringBSTR(bstr);
            Marshal.ZeroFreeBSTR(bstr);
            return passwordStr;
        }

        public void SaveData()
        {
            // The cloud root path is built from the user, so nothing can be saved before a user is
            // loaded.
            if (this.UserService == null || this.UserService.User == null)
            {
                LogHelper.UILogger.Debug("UserService or UserService.User is NULL, don't SaveData");
                return;
            }

            var rootPath = Common.Utility.ComposeCloudRootPath(this.storageAdapter, this.UserService);
            if (string.IsNullOrEmpty(rootPath))
            {
                LogHelper.UILogger.Debug("rootPath is empty, don't SaveData");
                return;
            }
            // Moves the file path to the cloud root before saving; the values already in memory
            // are written to the new location.
            this.Properties.UpdateRootPath(rootPath);
            this.Properties.Save();
        }

        /// <summary>
        /// Turns the adapter's callback into a blocking call. The calling thread polls every 100 ms
        /// until the callback has run, then returns its data, or null if the data is not a
        /// CloudFolder.
        /// </summary>
        private CloudFolder GetRootFolder()
        {
            CloudFolder root = null;
            bool isReady = false;
            storageAdapter.GetRootFolderAsync((eArgs) =>
                {
                    root = eArgs.Data as CloudFolder;
                    // Set after root is assigned, so the polling loop exits with the callback's
                    // result in place.
                    isReady = true;
                }, RequestPriority.High);

            while (isReady == false)
            {
                System.Threading.Thread.Sleep(100);
            }
            return root;
        }
    }
}
