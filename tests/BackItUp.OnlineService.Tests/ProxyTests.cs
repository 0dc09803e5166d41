/*
 * Tests proxy sign-in against a second stub server that demands Basic proxy credentials. Each test
 * points the default web proxy at that server and sets BACKITUP_SERVER to a host reached through
 * it. Dispose restores both, since both are process-wide. Connect counts how often the service
 * raises ProxyAuthorizationRequired and answers each time with the given user and password. The
 * right credentials succeed after one prompt and are saved for reuse, while missing or wrong ones
 * fail with 407 after a single prompt.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using Xunit;

namespace BackItUp.OnlineService.Tests
{
    /// <summary>
    /// Proxy sign-in against the stand-in in proxy mode: the system's proxy is the stand-in, and
    /// BACKITUP_SERVER names a host that is never looked up, so that requests go through it.
    /// </summary>
    public class ProxyTests : IDisposable
    {
        const string ProxyUser = "proxy-user";
        const string ProxyPassword = "p@ss w0rd!";
        /// <summary>
        /// Static, so every test in the class shares the one proxy server.
        /// </summary>
        static readonly CloudStub.StubServer proxy = Stub.NewServer(ProxyUser, ProxyPassword);

        readonly IWebProxy systemProxy = WebRequest.DefaultWebProxy;
        readonly string server = Environment.GetEnvironmentVariable("BACKITUP_SERVER");

        public ProxyTests()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + proxy.Port);
            Environment.SetEnvironmentVariable("BACKITUP_SERVER", "http://stub.test:" + proxy.Port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = systemProxy;
            Environment.SetEnvironmentVariable("BACKITUP_SERVER", server);
        }

        /// <summary>
        /// Builds a SecureString character by character, the form that the proxy event and
        /// ExtractPassword take.
        /// </summary>
        static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        /// <summary>
        /// Connects a new Google Drive service on folder, answering the proxy with user and password;
        /// returns how often the proxy asked.
        /// </summary>
        static int Connect(string folder, string user, string password, out ICloudService service, out CloudServiceEventArgs subscribed)
        {
            int asked = 0;
            service = CloudServiceFactory.CreateCloudService(folder, CloudStorageProvider.GoogleDrive);
            service.ProxyAuthorizationRequired += (sender, e) =>
            {
                asked++;
                Assert.Equal("http://127.0.0.1:" + proxy.Port + "/", e.ProxyUri);
                e.ProxyUserName = user;
                // A null password stays null rather than becoming an empty SecureString.
                e.ProxyPassword = password == null ? null : Secure(password);
            };
            // A service loaded from saved settings is already authorized, so its token is not
            // replaced.
            if (!service.IsAuthorized)
            {
                service.SetToken(Stub.Code);
            }
            subscribed = AccountTests.Subscribe(service);
            return asked;
        }

        [Fact]
        public void TheProxyIsAnsweredAndItsCredentialsAreSavedAndUsedAgain()
        {
            ICloudService service;
            CloudServiceEventArgs subscribed;
            // A new folder has no saved proxy credentials, so exactly one prompt is expected.
            Assert.Equal(1, Connect(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), ProxyUser, ProxyPassword, out service, out subscribed));
            Assert.True(subscribed.IsSucceeded);

            ((ICloudConfiguration)service).SaveData();
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BackItUp", "GoogleDrive", Stub.Email);
            // The handler would answer with nulls, so success with zero prompts shows that the
            // saved proxy credentials were used.
            Assert.Equal(0, Connect(folder, null, null, out service, out subscribed));
            Assert.True(subscribed.IsSucceeded);
        }

        [Fact]
        public void NoOrWrongCredentialsFailWithoutRetrying()
        {
            ICloudService service;
            CloudServiceEventArgs subscribed;
            // First no user name, then a wrong one. Each is asked for once, is not retried, and
            // the proxy's 407 becomes the ServiceError.
            foreach (var user in new[] { null, "intruder" })
            {
                Assert.Equal(1, Connect(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), user, "guess", out service, out subscribed));
                Assert.False(subscribed.IsSucceeded);
                Assert.Equal(407, (int)subscribed.Exception.ServiceError);
            }
        }

        [Fact]
        public void TheWholePasswordIsExtracted()
        {
            var service = (EllemexStorageService)CloudServiceFactory.CreateCloudService(Path.GetTempPath(), CloudStorageProvider.GoogleDrive);
            // The password holds '@', a space and '!', and ExtractPassword must return all of it.
            Assert.Equal(ProxyPassword, service.ExtractPassword(Secure(ProxyPassword)));
        }
    }
}
