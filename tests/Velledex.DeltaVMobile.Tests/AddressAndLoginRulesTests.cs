using System.Collections.Generic;
using System.Linq;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using Velledex.DeltaVMobile.Views;
using ReactiveUI;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class AddressAndLoginRulesTests
    {
        /// <summary>
        /// Obtained through GetInstance, the same accessor the Android head tests use to leave demo
        /// mode, so SetApiBaseUrl below writes to the object that accessor hands out.
        /// </summary>
        private readonly Config _config = Config.GetInstance();

        [Fact]
        public void ServerAddressesAreForcedToHttpsWithTheDefaultPortFilledInAndHidden()
        {
            // An address with no port gets 44155 and its http scheme becomes https; "plant:8443"
            // keeps its own port and, having no scheme, also comes out as https.
            Assert.Equal("https://plant:44155/", _config.ToUri("http://plant").ToString());
            Assert.Equal("https://plant:8443/", _config.ToUri("plant:8443").ToString());

            // GetBaseUrl is expected to give the address back as it was set, with no scheme, so
            // "plant" does not come back carrying the 44155 that ToUri adds.
            _config.SetApiBaseUrl("plant");
            Assert.Equal("plant", _config.GetBaseUrl());
            _config.SetApiBaseUrl("plant:8443");
            Assert.Equal("plant:8443", _config.GetBaseUrl());
        }

        [Fact]
        public void PortEightyAndUnparsableAddressesAreRefused()
        {
            // A bare host is valid. Port 80 is refused, and so is "pl ant:x", which has a space in
            // the host and a port that is not a number.
            Assert.True(_config.IsValidUrl("plant"));
            Assert.False(_config.IsValidUrl("plant:80"));
            Assert.False(_config.IsValidUrl("pl ant:x"));
        }

        [Fact]
        public void RelayAddressesNameTheirNamespaceAndHybridConnection()
        {
            Assert.True(_config.IsValidUrl("sb://plantrelay.planthc"));
            Assert.False(_config.IsValidUrl("sb://plantrelay"));
            Assert.False(_config.IsValidUrl("sb://plant-relay.planthc"));

            // The host is split at its dot: "plantrelay" becomes HcNamespace and "planthc" becomes
            // HcName.
            var credentials = RelayHelper.GetAzureRelayCredentials("sb://plantrelay.planthc");
            Assert.Equal("plantrelay", credentials.HcNamespace);
            Assert.Equal("planthc", credentials.HcName);
        }

        [Fact]
        public void TheServersErrorDescriptionsGiveTheirLoginOutcomes()
        {
            FormsPlatform.Install();
            var interpreter = new ErrorDescriptionInterpreter();

            // Most descriptions map to the outcome of the same name, but "InvalidCredentials"
            // gives CredentialError, and "SystemLicenseInvalid" and "LicenseExpired" give the
            // values ending in Error.
            Assert.Equal(AuthRequestResponse.CredentialError, interpreter.InterpretErrorDescription("InvalidCredentials"));
            Assert.Equal(AuthRequestResponse.NoMobileLicenses, interpreter.InterpretErrorDescription("NoMobileLicenses"));
            Assert.Equal(AuthRequestResponse.NotMobileUser, interpreter.InterpretErrorDescription("NotMobileUser"));
            Assert.Equal(AuthRequestResponse.SystemLicenseError, interpreter.InterpretErrorDescription("SystemLicenseInvalid"));
            Assert.Equal(AuthRequestResponse.LicenseExpiredError, interpreter.InterpretErrorDescription("LicenseExpired"));
            Assert.Equal(AuthRequestResponse.AccountLocked, interpreter.InterpretErrorDescription("AccountLocked"));
            Assert.Equal(AuthRequestResponse.MaxRegistrationRequests, interpreter.InterpretErrorDescription("MaxRegistrationRequests"));
            // A null description gives ServerNotReachable, and a description not in the list, such
            // as "invalid_scope", gives UnknownError.
            Assert.Equal(AuthRequestResponse.ServerNotReachable, interpreter.InterpretErrorDescription(null));
            Assert.Equal(AuthRequestResponse.UnknownError, interpreter.InterpretErrorDescription("invalid_scope"));
        }

        [Fact]
        public void SavedLoginsAreKeptPerServerWithoutPasswordsAndKeepTheirSendKeys()
        {
            // The helper reads saved logins through the lambda, which captures this local. Each
            // write returns the new stored text and the test assigns it back, so each call sees
            // the result of the one before it.
            var stored = "";
            var helper = new LoginInfoStorageHelper(() => stored);

            stored = helper.AddOrUpdate(new LoginCredentials { Username = "operator", Password = "secret", Server = "plant" });
            stored = helper.AddOrUpdate(new LoginCredentials { Username = "engineer", Password = "secret", Server = "other" });
            stored = helper.AddOrUpdateSendKey("plant", "key1");
            // Replaces the "plant" login with a new user who has no password and carries the send
            // key stored just before.
            stored = helper.AddOrUpdate(new LoginCredentials { Username = "operator2", Server = "plant", AzureSendKey = "key1" });

            // No password text reaches the stored string, even though two of the logins were given
            // one.
            Assert.DoesNotContain("secret", stored);
            Assert.Equal(new[] { "other", "plant" }, helper.GetLoginInformation().Keys.OrderBy(key => key));
            Assert.Equal("operator2", helper.GetLoginCredentials("plant").Username);
            Assert.Equal("key1", helper.GetSendKey("plant"));
            // With no server named, the credentials expected are those of "plant", the server
            // written last; an unknown server gives null.
            Assert.Equal("plant", helper.GetLoginCredentials().Server);
            Assert.Null(helper.GetLoginCredentials("unknown"));
        }

        [Fact]
        public void EachViewModelIsShownOnThePageThatIsItsView()
        {
            // Pages are found by scanning the assembly that holds App. A view model with no page,
            // such as AlarmViewModel, makes GetPageType throw InvalidOperationException.
            var navigationService = new NavigationService<ReactiveObject>();
            navigationService.RegisterViewModels(typeof(App).Assembly);

            Assert.Equal(typeof(Login), navigationService.GetPageType(typeof(LoginViewModel)));
            Assert.Equal(typeof(HomePage), navigationService.GetPageType(typeof(HomeListViewModel)));
            Assert.Equal(typeof(AlarmListPage), navigationService.GetPageType(typeof(ViewModels.AlarmListViewModel)));
            Assert.Equal(typeof(DeviceTermsAndConditionsPage), navigationService.GetPageType(typeof(DeviceTermsAndConditionsViewModel)));
            Assert.Throws<System.InvalidOperationException>(() => navigationService.GetPageType(typeof(AlarmViewModel)));
        }
    }
}
