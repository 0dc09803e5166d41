/*
 * Exercises the library's own cloud service against the shared stub server: sign-in, token
 * handoff, subscription, sign-out, the maintenance check, user data, acceptance of the terms, and
 * saved settings. The service reports each of these through an event. The static helpers
 * Authorize, Subscribe and SignIn wrap those event-based calls so that each test reads in
 * sequence. The drive and proxy tests reuse Subscribe. xUnit builds a new instance of the class
 * for every test, so the constructor runs before each one. The last two tests check the settings
 * file format and the dictionary text format directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BackItUp.Network.Common;
using Xunit;

namespace BackItUp.OnlineService.Tests
{
    /// <summary>
    /// The account jobs of the library's own service, through CloudServiceFactory against the stand-in.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// GetCloudService takes no folder and no provider, unlike CreateCloudService in the drive
        /// tests. Its saved settings live under the EllemexStorage folder checked in
        /// SavedSettingsHoldTheToken.
        /// </summary>
        readonly ICloudService service = CloudServiceFactory.GetCloudService();

        public AccountTests()
        {
            // The stub server is shared by all tests. A message left set by the maintenance test
            // would make the account service answer 503 to every other call, so it is cleared
            // first.
            Stub.Server.MaintenanceMessage = null;
        }

        internal static CloudServiceEventArgs Authorize(ICloudService service, string password)
        {
            // Hooks Authorized, makes the call and hands back the args that the event delivers.
            // The result comes from the event, not from the call's return, and the handler is
            // removed again afterwards.
            return Wait.ForEvent<CloudServiceEventArgs>(h => service.Authorized += h, h => service.Authorized -= h,
                () => service.Authorize(Stub.Email, password));
        }

        internal static CloudServiceEventArgs Subscribe(ICloudService service)
        {
            return Wait.ForEvent<CloudServiceEventArgs>(h => service.ServiceSubscribed += h, h => service.ServiceSubscribed -= h,
                service.SubscribeService);
        }

        internal static void SignIn(ICloudService service)
        {
            // Only the subscription's result is asserted; the authorization's own result is not
            // checked.
            Authorize(service, Stub.Password);
            Assert.True(Subscribe(service).IsSucceeded);
        }

        [Fact]
        public void SignInStoresTheTokenAndAWrongPasswordIsRefused()
        {
            var args = Authorize(service, Stub.Password);
            Assert.True(args.IsSucceeded);
            Assert.True(service.IsAuthorized);

            // A second sign-in with a wrong password must fail with the server's email/password
            // mismatch code, and the error is classed as a server error.
            args = Authorize(service, "wrong");
            Assert.False(args.IsSucceeded);
            Assert.Equal(ServerErrors.LoginEmailPwdDismatched, args.Exception.ServiceError);
            Assert.Equal(OnlineServiceErrors.ServerError, args.Exception.ErrorCode);
        }

        [Fact]
        public void TokenHandoffStoresTheTokenAndMigrationStripsTheScheme()
        {
            // SetToken accepts a token handed over from elsewhere and still raises Authorized, so
            // it is awaited like a password sign-in.
            var args = Wait.ForEvent<CloudServiceEventArgs>(h => service.Authorized += h, h => service.Authorized -= h,
                () => service.SetToken("handed"));
            Assert.True(args.IsSucceeded);
            Assert.Equal("handed", service.UserService.Properties.LoadProperty("AuthorizeToken"));

            // MigrateToken turns a stored value that still carries its scheme, "Bearer x", into
            // the bare "x" under the same key.
            service.MigrateToken("Bearer x");
            Assert.Equal("x", service.UserService.Properties.LoadProperty("AuthorizeToken"));
        }

        [Fact]
        public void SubscribeFillsUserAndSpaceAndRenewsWithTheRefreshToken()
        {
            Authorize(service, Stub.Password);
            Assert.True(Subscribe(service).IsSucceeded);
            // Subscribe fills both User and Subscription from what the account service returns;
            // the capacity compared is the fixed AccountService.Capacity.
            Assert.Equal("Ann Lee", service.UserService.User.Displayname);
            Assert.Equal(Stub.Email, service.UserService.User.Email);
            Assert.Equal(CloudStub.AccountService.Capacity, service.UserService.Subscription.TotalSpace);
            Assert.False(service.UserService.Subscription.IsPaidVersion);
            // Plan is reachable only on the concrete Subscription type, hence the cast.
            Assert.Equal("USD", ((Subscription)service.UserService.Subscription).Plan.Price.Currency);

            // Subscribing leaves a RefreshToken behind, and a second Subscribe must then succeed,
            // which covers renewal with that token.
            Assert.NotNull(service.UserService.Properties.LoadProperty("RefreshToken"));
            Assert.True(Subscribe(service).IsSucceeded);
        }

        [Fact]
        public void SignOutForgetsTheToken()
        {
            SignIn(service);
            // Revoke reports through Revoked; afterwards the service no longer counts as
            // authorized.
            var args = Wait.ForEvent<CloudServiceEventArgs>(h => service.Revoked += h, h => service.Revoked -= h, service.Revoke);
            Assert.True(args.IsSucceeded);
            Assert.False(service.IsAuthorized);
        }

        [Fact]
        public void MaintenanceCheckReportsTheServerState()
        {
            SignIn(service);
            // Set only after SignIn, because while the message is set the account service answers
            // 503 to every call except the maintenance check.
            Stub.Server.MaintenanceMessage = "Back at noon";
            var args = Wait.ForEvent<CloudServiceWithDataEventArgs<MaintanceMode>>(h => service.MaintanceModeChecked += h,
                h => service.MaintanceModeChecked -= h, service.CheckMaintanceMode);
            // The check itself still succeeds and carries the message text back.
            Assert.True(args.IsSucceeded);
            Assert.True(args.Data.IsInMaintance);
            Assert.Equal("Back at noon", args.Data.Message);

            // Any other call during maintenance fails as such.
            var user = service.UserService;
            // Any other request, here RequestUser, then fails with the maintenance error code.
            var failed = Wait.ForEvent<CloudServiceEventArgs>(h => user.UserReady += h, h => user.UserReady -= h, user.RequestUser);
            Assert.Equal(ServerErrors.ServiceInMentance, failed.Exception.ServiceError);
        }

        [Fact]
        public void UserServiceReportsUserSubscriptionsAndAcceptedTerms()
        {
            SignIn(service);
            var user = service.UserService;
            Assert.True(Wait.ForEvent<CloudServiceEventArgs>(h => user.UserReady += h, h => user.UserReady -= h, user.RequestUser).IsSucceeded);

            var subscriptions = Wait.ForEvent<CloudServiceEventArgs>(h => user.SubscriptionsReady += h, h => user.SubscriptionsReady -= h,
                user.RequestSubscriptions);
            // SubscriptionsReady delivers args that carry the subscription as data, hence the cast
            // to read TotalSpace.
            Assert.Equal(CloudStub.AccountService.Capacity, ((CloudServiceWithDataEventArgs<IStorageSubscription>)subscriptions).Data.TotalSpace);

            // Today's date with the signed-in email succeeds, while an unknown email and an old
            // date each fail with their own server code.
            Assert.True(AcceptTerms(Stub.Email, DateTime.UtcNow).IsSucceeded);
            Assert.Equal(ServerErrors.AcceptTOSEmailNotFound, AcceptTerms("nobody@example.com", DateTime.UtcNow).Exception.ServiceError);
            Assert.Equal(ServerErrors.AcceptTOSTosDateOld, AcceptTerms(Stub.Email, new DateTime(2019, 1, 1)).Exception.ServiceError);
        }

        /// <summary>
        /// Wraps AcceptTOS, which reports through TOSAccepted, so that each case above fits on one
        /// line.
        /// </summary>
        CloudServiceEventArgs AcceptTerms(string email, DateTime date)
        {
            var user = service.UserService;
            return Wait.ForEvent<CloudServiceEventArgs>(h => user.TOSAccepted += h, h => user.TOSAccepted -= h, () => user.AcceptTOS(email, date));
        }

        [Fact]
        public void SavedSettingsHoldTheToken()
        {
            SignIn(service);
            ((ICloudConfiguration)service).SaveData();

            // SaveData writes to EllemexStorage.dat under
            // LocalApplicationData\BackItUp\EllemexStorage\<email>. Reading that file with a new
            // Properties object shows that the token survived the save.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BackItUp", "EllemexStorage", Stub.Email);
            var saved = new Properties(folder, "EllemexStorage.dat");
            Assert.Equal(service.UserService.Properties.LoadProperty("AuthorizeToken"), saved.LoadProperty("AuthorizeToken"));
        }

        [Fact]
        public void ACallWithoutTokenFailsAsUnauthorizedWithTheServersDetail()
        {
            SignIn(service);
            // Revoke drops the token, so the next request goes out without one.
            Wait.ForEvent<CloudServiceEventArgs>(h => service.Revoked += h, h => service.Revoked -= h, service.Revoke);

            var user = service.UserService;
            var args = Wait.ForEvent<CloudServiceEventArgs>(h => user.SubscriptionsReady += h, h => user.SubscriptionsReady -= h,
                user.RequestSubscriptions);
            // Locally the failure is classed as NotAuthorize, while the server's Unauthorized code
            // and its message text reach the caller as sent.
            Assert.Equal(OnlineServiceErrors.NotAuthorize, args.Exception.ErrorCode);
            Assert.Equal(ServerErrors.Unauthorized, args.Exception.ServiceError);
            Assert.Equal("Invalid or missing token", args.Exception.Message);
        }

        [Fact]
        public void PropertiesKeepSeparatorsThroughSaveAndLoad()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var properties = new Properties(folder, "test.dat");
            // The key and value contain ':', ';' and '%', which the file format must carry
            // through. A plain pair alongside them checks that the neighbouring entry still loads.
            properties.SetProperty("a:b", "c;d%e");
            properties.SetProperty("plain", "1");
            properties.Save();

            var loaded = new Properties(folder, "test.dat");
            Assert.Equal("c;d%e", loaded.LoadProperty("a:b"));
            Assert.Equal("1", loaded.LoadProperty("plain"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ADictionaryWithAnEmptyValueComesBackFromItsText()
        {
            // Both an empty value and a value that holds '=' must come back unchanged from the
            // text that DictToString produces.
            var dict = new Dictionary<string, string> { { "a", "" }, { "b", "x=1" } };
            Assert.Equal(dict, DictionaryConvert.GetDict(DictionaryConvert.DictToString(dict)));
        }
    }
}
