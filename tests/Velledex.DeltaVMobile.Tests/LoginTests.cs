/*
 * Drives the login page against a local ServerHost by setting the login view model's fields and
 * running its commands on the main thread, then waits for a page change or for a new alert. The
 * tests cover a good login with push-token registration, every failure message in order,
 * installing an untrusted certificate, the device terms and registration flow, and saved logins,
 * including a new login after the server drops its tokens. The server's State records issued
 * tokens, devices and notification registrations, so the asserts check what the app actually sent.
 * The Firebase token is process-wide, so a test that sets it puts null back in a finally block.
 */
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
            // The token is set before launch so the app has one to register once the login
            // succeeds.
            SetFirebaseToken("fcm-token");
            try
            {
                AndroidHost.Launch();
                LogIn("operator", "operator1", server.Address);
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);

                var home = ((HomePage)FormsPlatform.CurrentPage).ViewModel;
                AndroidHost.WaitFor(() => home.FilteredListViewModels.Count > 0);
                Assert.Contains(home.FilteredListViewModels, list => list.ListName == "Boiler Overview");
                var config = Locator.Current.GetService<Config>();
                // The server maps the app's stored auth token back to a user name, which shows the
                // saved token is the one this login issued.
                Assert.Equal("operator", server.State.UserForToken(config.AuthToken));
                Assert.Equal(3.0, config.Version);
                // Registration happens after the login, asynchronously, so the test waits for it
                // instead of asserting at once.
                AndroidHost.WaitFor(() => server.State.NotificationRegistrations.Any());
                Assert.Equal("fcm-token", server.State.NotificationRegistrations.Single().DeviceToken);
            }
            finally
            {
                // Resetting to null keeps later tests in the same process from registering this
                // token.
                SetFirebaseToken(null);
            }
        }

        [Fact]
        public void EachFailedLoginShowsThePagesMessage()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch();

            // An empty password must not add an alert, because the expected list begins with the
            // bad-URL message. Flush finishes the pending work before FailToLogIn counts alerts.
            LogIn("operator", "", server.Address);
            FormsPlatform.Flush();
            // An address of "plant:80" gives the InvalidServerUrl message.
            FailToLogIn("operator", "operator1", "plant:80");
            FailToLogIn("operator", "wrong", server.Address);
            // Only the port differs from the server just used: the app must not reuse its client.
            FailToLogIn("operator", "operator1", "localhost:" + UnusedPort());
            foreach (var user in new[] { "nolicence", "deskuser", "badlicence", "expired", "locked", "busytech" })
            {
                // Each test user's password is its name plus "1". The six users give the last six
                // failures in the expected array, in the same order.
                FailToLogIn(user, user + "1", server.Address);
            }

            var expected = new[]
            {
                LoginFailure.InvalidServerUrl, LoginFailure.InvalidCredentials, LoginFailure.ServerCommunicationError,
                LoginFailure.NoMobileLicenses, LoginFailure.NotMobileUser, LoginFailure.SystemLicenseInvalid,
                LoginFailure.LicenseExpired, LoginFailure.AccountLocked, LoginFailure.MaxRegistrationRequests
            };
            // The alerts are compared in order, so each failed attempt must add exactly one alert
            // with that failure's message.
            Assert.Equal(expected.Select(failure => failure.GetUserErrorMessage()), FormsPlatform.Alerts.Select(alert => alert.Message));
            Assert.All(FormsPlatform.Alerts, alert => Assert.Equal("Login Failed", alert.Title));
            Assert.IsType<Login>(FormsPlatform.CurrentPage);
            // No attempt may leave the server with an issued token.
            Assert.Empty(server.State.Tokens);
        }

        [Fact]
        public void AnUntrustedCertificateIsShownInstalledAndThenTrusted()
        {
            using var server = ServerHost.Start(trusted: false);
            AndroidHost.Launch();

            // The queued true answers the certificate prompt as if the user tapped Install.
            FormsPlatform.QueueAnswer(true);
            FailToLogIn("operator", "operator1", server.Address);
            var alert = FormsPlatform.Alerts.Single();
            Assert.Equal("Connection Failed", alert.Title);
            Assert.Contains("Thumbprint:\n" + server.Certificate.Thumbprint, alert.Message);
            Assert.Equal("Install", alert.Accept);

            LogIn("operator", "operator1", server.Address);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            // The second login succeeds with the certificate now trusted and adds no alert, so
            // only the first alert remains.
            Assert.Single(FormsPlatform.Alerts);
        }

        [Fact]
        public void AnUnregisteredDeviceAcceptsTheTermsAndRequestsRegistration()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch();
            // The phone id is read before login so it can be compared with the id the registration
            // page shows and the server stores.
            var phoneId = Locator.Current.GetService<IDevice>().GetId();

            LogIn("fieldtech", "fieldtech1", server.Address);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is DeviceTermsAndConditionsPage);
            Execute(((DeviceTermsAndConditionsPage)FormsPlatform.CurrentPage).ViewModel.AcceptCommand);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is DeviceRegistrationPage);
            var registration = ((DeviceRegistrationPage)FormsPlatform.CurrentPage).ViewModel;
            Assert.Equal(phoneId, registration.DeviceId);
            Execute(registration.RegisterDeviceCommand);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is DevicePendingApprovalPage);

            // The server files the device under the user who asked for it, and the device stays
            // pending.
            Assert.Equal("fieldtech", server.State.Devices[phoneId].Username);
            Assert.Equal(ApiServer.DeviceRegistrationStatus.Pending, server.State.GetDeviceStatus(phoneId));
            Execute(((DevicePendingApprovalPage)FormsPlatform.CurrentPage).ViewModel.BackCommand);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Login);
            // A second login with a pending device goes straight to the pending page, with no
            // terms page and no alert.
            LogIn("fieldtech", "fieldtech1", server.Address);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is DevicePendingApprovalPage);
            Assert.Empty(FormsPlatform.Alerts);
        }

        [Fact]
        public void SavedLoginsFillTheServerHistoryAndLogInAgainWhenTheServerAnswers401()
        {
            using var server = ServerHost.Start();
            using var other = ServerHost.Start();
            AndroidHost.Launch();
            using var physicalDevice = AndroidHost.UsePhysicalDevice();

            LogIn("engineer", "engineer1", other.Address);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            LogOut();
            LogIn("operator", "operator1", server.Address);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            var home = ((HomePage)FormsPlatform.CurrentPage).ViewModel;
            AndroidHost.WaitFor(() => home.FilteredListViewModels.Count > 0 && ((ICommand)home.LoadPageCommand).CanExecute(null));

            // Clearing the tokens under the server's lock makes the app's token stale. The refresh
            // then fails, the app must log in again with its saved login, and a new token
            // appearing shows that it did.
            lock (server.State.Lock) server.State.Tokens.Clear();
            FormsPlatform.RunOnMainThread(() => home.RefreshCommand.Execute(null));
            AndroidHost.WaitFor(() => server.State.Tokens.Any() && ((ICommand)home.LoadPageCommand).CanExecute(null));
            Assert.False(home.ShowConnectionError);

            LogOut();
            var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
            Assert.True(login.ServerHistoryVisibility);
            // Both servers used must be in the history, compared sorted because their order is not
            // part of the rule.
            Assert.Equal(new[] { other.Address, server.Address }.OrderBy(address => address), login.ServerList.OrderBy(address => address));
            FormsPlatform.RunOnMainThread(() =>
            {
                login.Password = "typed for another server";
                login.SelectedIndex = login.ServerList.IndexOf(other.Address);
                // Choosing a saved server and leaving the field fills in that server's saved user
                // name and clears the password typed for the other server.
                login.ServerFieldOnUnfocusedCommand.Execute(null);
            });
            Assert.Equal((other.Address, "engineer", ""), (login.Server, login.Username, login.Password));
        }

        /// <summary>
        /// Commands run through ICommand on the main thread because executing them changes bound
        /// properties and navigation.
        /// </summary>
        private static void Execute(ReactiveUI.IReactiveCommand command)
        {
            FormsPlatform.RunOnMainThread(() => ((ICommand)command).Execute(null));
        }

        private static void LogOut()
        {
            Execute(Locator.Current.GetService<PreferencesViewModel>().LogoutCommand);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Login);
        }

        private static void LogIn(string username, string password, string address)
        {
            // The login page must be current, or the cast throws. This helper does not wait, so
            // each caller waits for its own outcome.
            var vm = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() =>
            {
                vm.Username = username;
                vm.Password = password;
                vm.Server = address;
                ((ICommand)vm.LoginCommand).Execute(null);
            });
        }

        private static void FailToLogIn(string username, string password, string address)
        {
            // The alert count taken before the attempt lets the wait pass only on an alert added
            // by this attempt.
            var shown = FormsPlatform.Alerts.Count;
            LogIn(username, password, address);
            AndroidHost.WaitFor(() => FormsPlatform.Alerts.Count > shown);
        }

        private static int UnusedPort()
        {
            // Port 0 lets the system pick a free loopback port; stopping the listener releases it,
            // so nothing answers there.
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
            // Setting the static token and then calling OnTokenRefresh mirrors Android's callback,
            // so the app reads the new value.
            FirebaseInstanceId.Instance.Token = token;
            new DeltaVFirebaseIIDService().OnTokenRefresh();
        }
    }
}
