using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Input;
using Velledex.DeltaVMobile.D.Droid.Notifications;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.Views;
using Firebase.Iid;
using Splat;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginOpensTheHomeListAndRegistersTheDeviceToken()
        {
            using var server = ServerHost.Start();
            SetFirebaseToken("fcm-token");
            try
            {
                AndroidHost.Launch();
                var vm = LogIn("operator", "operator1", server.Address);
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);

                var home = ((HomePage)FormsPlatform.CurrentPage).ViewModel;
                AndroidHost.WaitFor(() => home.FilteredListViewModels.Count > 0);
                Assert.Contains(home.FilteredListViewModels, list => list.ListName == "Boiler Overview");
                var config = Locator.Current.GetService<Config>();
                Assert.Equal("operator", server.State.UserForToken(config.AuthToken));
                Assert.Equal(3.0, config.Version);
                AndroidHost.WaitFor(() => server.State.NotificationRegistrations.Any());
                Assert.Equal("fcm-token", server.State.NotificationRegistrations.Single().DeviceToken);
            }
            finally
            {
                SetFirebaseToken(null);
            }
        }

        [Fact]
        public void EachFailedLoginShowsThePagesMessage()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch();

            LogIn("operator", "", server.Address);
            FormsPlatform.Flush();
            FailToLogIn("operator", "operator1", "plant:80");
            FailToLogIn("operator", "wrong", server.Address);
            FailToLogIn("operator", "operator1", "localhost:" + UnusedPort());
            foreach (var user in new[] { "nolicence", "deskuser", "badlicence", "expired", "locked", "busytech" })
            {
                FailToLogIn(user, user + "1", server.Address);
            }

            var expected = new[]
            {
                LoginFailure.InvalidServerUrl, LoginFailure.InvalidCredentials, LoginFailure.ServerCommunicationError,
                LoginFailure.NoMobileLicenses, LoginFailure.NotMobileUser, LoginFailure.SystemLicenseInvalid,
                LoginFailure.LicenseExpired, LoginFailure.AccountLocked, LoginFailure.MaxRegistrationRequests
            };
            Assert.Equal(expected.Select(failure => failure.GetUserErrorMessage()), FormsPlatform.Alerts.Select(alert => alert.Message));
            Assert.All(FormsPlatform.Alerts, alert => Assert.Equal("Login Failed", alert.Title));
            Assert.IsType<Login>(FormsPlatform.CurrentPage);
            Assert.Empty(server.State.Tokens);
        }

        [Fact]
        public void AnUntrustedCertificateIsShownInstalledAndThenTrusted()
        {
            using var server = ServerHost.Start(trusted: false);
            AndroidHost.Launch();

            FormsPlatform.QueueAnswer(true);
            FailToLogIn("operator", "operator1", server.Address);
            var alert = FormsPlatform.Alerts.Single();
            Assert.Equal("Connection Failed", alert.Title);
            Assert.Contains("Thumbprint:\n" + server.Certificate.Thumbprint, alert.Message);
            Assert.Equal("Install", alert.Accept);

            LogIn("operator", "operator1", server.Address);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            Assert.Single(FormsPlatform.Alerts);
        }

        private static LoginViewModel LogIn(string username, string password, string address)
        {
            var vm = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() =>
            {
                vm.Username = username;
                vm.Password = password;
                vm.Server = address;
                ((ICommand)vm.LoginCommand).Execute(null);
            });
            return vm;
        }

        private static void FailToLogIn(string username, string password, string address)
        {
            var shown = FormsPlatform.Alerts.Count;
            LogIn(username, password, address);
            AndroidHost.WaitFor(() => FormsPlatform.Alerts.Count > shown);
        }

        private static int UnusedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// As Android does when the device's push token changes.
        /// </summary>
        private static void SetFirebaseToken(string token)
        {
            FirebaseInstanceId.Instance.Token = token;
            new DeltaVFirebaseIIDService().OnTokenRefresh();
        }
    }
}
