using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CloudStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackItUp.OnlineService.Tests
{
    /// <summary>
    /// The stand-in server, started once in the test process, with BACKITUP_SERVER pointing at it.
    /// </summary>
    static class Stub
    {
        // Not constants, so that any use of them starts the server first.
        public static readonly string Email = "ann@example.com";
        public static readonly string Password = "secret";
        public static readonly string Code = "code-from-the-drive";

        public static readonly StubServer Server;

        static Stub()
        {
            Server = NewServer(null, null);
            BackItUp.Network.Common.CloudClientKeys.ClientId = "client";
            BackItUp.Network.Common.CloudClientKeys.ClientSecret = "secret";
            Environment.SetEnvironmentVariable("BACKITUP_SERVER", "http://127.0.0.1:" + Server.Port);
        }

        /// <summary>
        /// A started server on a free port with the test account and code; a proxy when the proxy
        /// credentials are given.
        /// </summary>
        public static StubServer NewServer(string proxyUserName, string proxyPassword)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new StubServer(port, new[] { new Account(Email, Password, "Ann", "Lee") }) { ProxyUserName = proxyUserName, ProxyPassword = proxyPassword };
            server.Codes[Code] = server.Accounts[0];
            server.Start();
            return server;
        }
    }

    static class Wait
    {
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Runs start and returns the args of the first event that add's handler receives.
        /// </summary>
        public static T ForEvent<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Action start)
        {
            var done = new TaskCompletionSource<T>();
            EventHandler<T> handler = (sender, e) => done.TrySetResult(e);
            add(handler);
            try
            {
                start();
                Assert.True(done.Task.Wait(timeout), "the event was not raised");
                return done.Task.Result;
            }
            finally
            {
                remove(handler);
            }
        }

        /// <summary>
        /// Runs start with a callback and returns what the callback receives.
        /// </summary>
        public static T ForCallback<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            start(result => done.TrySetResult(result));
            Assert.True(done.Task.Wait(timeout), "the callback was not called");
            return done.Task.Result;
        }
    }
}
