using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content.PM;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.Views;
using Splat;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class RelayTests : IDisposable
    {
        private const string RelayAddress = "sb://plantrelay.planthc";
        private readonly Dictionary<string, string> _manifestMetaData = new Dictionary<string, string>(PackageManager.ApplicationMetaData);

        [Fact]
        public void ARelayAddressLogsInAndLoadsTheHomeListThroughTheRelay()
        {
            using var server = ServerHost.Start();
            PointRelayAt(server);
            AndroidHost.Launch();

            LogIn("operator", "operator1");
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            var home = ((HomePage)FormsPlatform.CurrentPage).ViewModel;
            AndroidHost.WaitFor(() => home.FilteredListViewModels.Count > 0);

            Assert.False(home.ShowConnectionError);
            Assert.Equal($"https://{server.Address}/relay/plantrelay/planthc/", Locator.Current.GetService<Config>().ApiBaseUrl.ToString());
        }

        /// <summary>
        /// The relay rejects a signature that expired by its clock. With the relay's clock two
        /// hours ahead of the phone's, the key is fetched again once, then the login fails; on an
        /// emulator no key is stored, so the next login fetches a key anew.
        /// </summary>
        [Fact]
        public void ARejectedSendKeyIsFetchedAgainOnlyOnce()
        {
            using var server = ServerHost.Start();
            PointRelayAt(server);
            AndroidHost.Launch();

            server.State.Clock = () => DateTime.UtcNow.AddHours(2);
            LogIn("operator", "operator1");
            AndroidHost.WaitFor(() => FormsPlatform.Alerts.Any());
            Assert.Equal(LoginFailure.UnknownError.GetUserErrorMessage(), FormsPlatform.Alerts.Single().Message);
            Assert.Equal(2, server.State.RelayAccessTokens.Count);
            Assert.False(Locator.Current.GetService<IAuthService>().IsUserLoggedIn());

            server.State.Clock = () => DateTime.UtcNow;
            LogIn("operator", "operator1");
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            Assert.Equal(3, server.State.RelayAccessTokens.Count);
        }

        [Fact]
        public void AStoredSendKeyIsReusedAndFetchedAgainOnceWhenRejected()
        {
            using var server = ServerHost.Start();
            PointRelayAt(server);
            AndroidHost.Launch();
            using var physicalDevice = AndroidHost.UsePhysicalDevice();

            LogInAndOut();
            server.State.RotateSendKey("operator");
            LogInAndOut();
            Assert.Equal(2, server.State.RelayAccessTokens.Count);
            LogInAndOut();
            Assert.Equal(2, server.State.RelayAccessTokens.Count);
        }

        [Fact]
        public void TheGracePeriodWarningCountsWholeDays()
        {
            using var server = ServerHost.Start();
            PointRelayAt(server);

            foreach (var (hours, warning) in new[] { ("72", "in 3 days."), ("30", "in a day."), ("5", "in less than a day.") })
            {
                server.State.Settings.Version.GracePeriodValidity = hours;
                AndroidHost.Launch();
                LogIn("operator", "operator1");
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
                Assert.Contains("will stop working " + warning, FormsPlatform.Alerts.Single().Message);
                LogOut();
            }
        }

        [Fact]
        public void ALinkSharedFromARelayLoginOpensAfterLogin()
        {
            using var server = ServerHost.Start();
            PointRelayAt(server);
            AndroidHost.Launch();
            LogIn("operator", "operator1");
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);

            var details = Locator.Current.GetService<ParameterDetailsViewModel>();
            details.Id = 3;
            // Let the load the Id starts finish and stop its polling, as the page does when it
            // disappears, so no request of this login is left running at the logout.
            AndroidHost.WaitFor(() => details.DetailsLoaded);
            details.StopTimer();
            details.DisposeTask();
            var link = Locator.Current.GetService<ShareViewHelper>().GetShareViewUrl(details);
            Assert.Contains("/-sb-plantrelay.planthc/parameterdetails/3", link);

            LogOut();
            AndroidHost.Launch();
            // As MainActivity.HandleIntent does with a shared-view link.
            FormsPlatform.RunOnMainThread(() => Locator.Current.GetService<ShareViewHelper>().OpenShareView(link));
            Assert.IsType<Login>(FormsPlatform.CurrentPage);
            LogIn("operator", "operator1");
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is ParameterDetailsPage);
            var page = (ParameterDetailsPage)FormsPlatform.CurrentPage;
            AndroidHost.WaitFor(() => page.ViewModel.ParameterName == "Drum Level");
        }

        private static void LogInAndOut()
        {
            LogIn("operator", "operator1");
            LogOut();
        }

        /// <summary>
        /// Logs out from Preferences, as the user does, once the home list has loaded: the home page's
        /// polling has stopped, so a launch in the same test finds no request of the last login
        /// still running, which would log in again with the saved login when the launch drops the
        /// token (a new process has no such requests).
        /// </summary>
        private static void LogOut()
        {
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage page && page.ViewModel.FilteredListViewModels.Count > 0 && ((ICommand)page.ViewModel.LoadPageCommand).CanExecute(null));
            var preferences = AndroidHeadTests.OpenPreferences();
            FormsPlatform.RunOnMainThread(() => ((ICommand)preferences.ViewModel.LogoutCommand).Execute(null));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Login);
        }

        private static void LogIn(string username, string password)
        {
            var vm = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() =>
            {
                vm.Username = username;
                vm.Password = password;
                vm.Server = RelayAddress;
                ((ICommand)vm.LoginCommand).Execute(null);
            });
        }

        /// <summary>
        /// The manifest's relay settings pointed at the server stand-in's relay and key service
        /// (put back by Dispose).
        /// </summary>
        private static void PointRelayAt(ServerHost server)
        {
            PackageManager.ApplicationMetaData["RelayApiUrl"] = $"https://{server.Address}/relaykey/";
            PackageManager.ApplicationMetaData["RelayNamespaceFormat"] = server.Address + "/relay/{0}";
        }

        public void Dispose()
        {
            foreach (var entry in _manifestMetaData)
            {
                PackageManager.ApplicationMetaData[entry.Key] = entry.Value;
            }
        }
    }
}
