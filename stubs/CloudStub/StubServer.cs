// Stand-in server for the outside services that the library talks to: its own account service
// and storage service, Google Drive, OneDrive and Amazon Drive. It is not any of those services:
// it keeps accounts from its command line and folders and files in memory, and answers the
// requests that the library sends, at the paths and in the shapes that the library reads. It
// listens on 127.0.0.1 only; the library reaches it through the setting BACKITUP_SERVER, so each
// request arrives as /HOST/PATH?QUERY and HOST tells the services apart.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    public class Account
    {
        public Account(string email, string password, string firstname, string lastname)
        {
            Email = email;
            Password = password;
            Firstname = firstname;
            Lastname = lastname;
        }

        public string Email { get; private set; }
        public string Password { get; private set; }
        public string Firstname { get; private set; }
        public string Lastname { get; private set; }
    }

    public class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Action<Exchange>> services = new Dictionary<string, Action<Exchange>>();
        private ProxyFront proxy;

        public StubServer(int port, IEnumerable<Account> accounts)
        {
            Port = port;
            Accounts = accounts.ToList();
            var account = new AccountService(this);
            services[AccountService.PortalHost] = account.Handle;
            services[AccountService.AccountHost] = account.Handle;
            Storage = new StorageService(account);
            services[AccountService.StorageHost] = Storage.Handle;
            Google = new GoogleDriveService(this);
            services[GoogleDriveService.Host] = Google.Handle;
            OneDrive = new OneDriveService(this);
            services[OneDriveService.Host] = OneDrive.Handle;
            services[OneDriveService.LoginHost] = OneDrive.Handle;
            Amazon = new AmazonDriveService(this);
            services[AmazonDriveService.ApiHost] = Amazon.Handle;
            services[AmazonDriveService.MetadataHost] = Amazon.Handle;
            services[AmazonDriveService.ContentHost] = Amazon.Handle;
        }

        public int Port { get; private set; }

        public IList<Account> Accounts { get; private set; }

        public StorageService Storage { get; private set; }

        public GoogleDriveService Google { get; private set; }

        public OneDriveService OneDrive { get; private set; }

        public AmazonDriveService Amazon { get; private set; }

        /// <summary>
        /// The authorization codes that the drives' token endpoints accept, and whose they are.
        /// </summary>
        public Dictionary<string, Account> Codes { get; } = new Dictionary<string, Account>();

        /// <summary>
        /// While set, the account service answers 503 to all but its maintenance check.
        /// </summary>
        public string MaintenanceMessage { get; set; }

        /// <summary>
        /// With these set before Start, the server answers as a proxy that wants them (Basic) on
        /// every request.
        /// </summary>
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Serialises all work on the in-memory state.
        /// </summary>
        public object Locker { get; } = new object();

        public void Start()
        {
            int innerPort = Port;
            if (ProxyUserName != null)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                innerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                proxy = new ProxyFront(Port, innerPort, ProxyUserName, ProxyPassword);
                proxy.Start();
            }
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", innerPort));
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "CloudStub" }.Start();
        }

        public void Dispose()
        {
            if (proxy != null)
            {
                proxy.Stop();
            }
            listener.Close();
        }

        public static void Error(Exchange exchange, int status, string code, string message)
        {
            exchange.Reply(status, new JObject
            {
                ["message"] = message,
                ["details"] = new JObject { ["code"] = code, ["message"] = message }
            });
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var exchange = new Exchange(context);
            try
            {
                Action<Exchange> service;
                if (services.TryGetValue(exchange.Host, out service))
                {
                    exchange.Body.ToString();
                    lock (Locker)
                    {
                        service(exchange);
                    }
                }
                else
                {
                    Error(exchange, 404, "404", "No service at " + exchange.Host);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Error(exchange, 500, "500", ex.Message);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
