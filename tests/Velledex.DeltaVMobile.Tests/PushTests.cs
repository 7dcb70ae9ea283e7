/*
 * Feeds push data straight into the app's messaging and token services, reads the banners from the
 * NotificationManager record, and replays a banner tap by handing its intent to the launched
 * activity. The tests check that the token is registered after login, that alarm and custom pushes
 * open their page on top of Home, and that a tap while logged out is held until a login. They also
 * check which keys give a plain banner or none. The shared LogIn helper waits until the login page
 * has gone, so callers can continue at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Firebase.Iid;
using Firebase.Messaging;
using Velledex.DeltaVMobile.D.Droid.Notifications;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Views;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using NotificationManager = Android.App.NotificationManager;

namespace Velledex.DeltaVMobile.Tests
{
    public class PushTests
    {
        [Fact]
        public void AfterALoginTheFirebaseTokenIsRegisteredWithTheServer()
        {
            using var server = ServerHost.Start();
            // The token is set and refreshed before launch, so it is already known when the login
            // triggers registration.
            FirebaseInstanceId.Instance.Token = "fcm-token-1";
            try
            {
                new DeltaVFirebaseIIDService().OnTokenRefresh();
                AndroidHost.Launch();

                LogIn(server);
                AndroidHost.WaitFor(() => server.State.NotificationRegistrations.Any());

                var registration = server.State.NotificationRegistrations.Single();
                Assert.Equal("fcm-token-1", registration.DeviceToken);
                Assert.Equal("fcm", registration.Platform);
                Assert.Equal(Locator.Current.GetService<IDevice>().GetId(), registration.PhoneIdentifier);
                Assert.Equal("operator", registration.Username);
            }
            finally
            {
                // Setting null back keeps the token from leaking into later tests in the same
                // process.
                FirebaseInstanceId.Instance.Token = null;
                new DeltaVFirebaseIIDService().OnTokenRefresh();
            }
        }

        [Fact]
        public void AnAlarmPushShowsABannerWhoseTapOpensTheAlarmListOverHome()
        {
            using var server = ServerHost.Start();
            var activity = AndroidHost.Launch();
            LogIn(server);
            // The record is cleared after login so Single below sees only this push's banner.
            NotificationManager.ClearRecords();
            new DeltaVFirebaseMessagingService().OnMessageReceived(new RemoteMessage("sender", new Dictionary<string, string>
            {
                ["AlarmListId"] = "2", ["AlarmTitle"] = "FIC350112 HI_HI", ["AlarmDetail"] = "Fuel Flow Critically High"
            }));

            var banner = NotificationManager.Posted.Single().Notification;
            Assert.Equal("DeltaV Mobile Alarm", banner.ContentTitle);
            // The banner text is the alarm title and the detail joined by a newline.
            Assert.Equal("FIC350112 HI_HI\nFuel Flow Critically High", banner.ContentText);

            // The tap is replayed on the main thread by giving the banner's intent to the running
            // activity.
            FormsPlatform.RunOnMainThread(() => activity.PerformNewIntent(banner.ContentIntent.Intent));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is AlarmListPage);

            var page = (AlarmListPage)FormsPlatform.CurrentPage;
            Assert.Equal(2, page.ViewModel.AlarmListId);
            // Home stays the navigation root, so going back from the alarm list returns to Home.
            Assert.IsType<HomePage>(((NavigationPage)Application.Current.MainPage).RootPage);
        }

        [Fact]
        public void ACustomPushTappedWhileLoggedOutOpensTheParameterAfterLogin()
        {
            using var server = ServerHost.Start();
            var activity = AndroidHost.Launch();
            NotificationManager.ClearRecords();
            new DeltaVFirebaseMessagingService().OnMessageReceived(new RemoteMessage("sender", new Dictionary<string, string>
            {
                ["WatchListItemId"] = "3", ["Header"] = "Drum level", ["Detail"] = "Above limit"
            }));

            var banner = NotificationManager.Posted.Single().Notification;
            Assert.Equal("DeltaV Mobile Custom Notification", banner.ContentTitle);
            FormsPlatform.RunOnMainThread(() => activity.PerformNewIntent(banner.ContentIntent.Intent));
            // Flush completes any queued work, so the check shows the tap left the login page in
            // place.
            FormsPlatform.Flush();
            Assert.IsType<Login>(FormsPlatform.CurrentPage);

            LogIn(server);
            // After the login the held tap is acted on and opens parameter 3.
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is ParameterDetailsPage);

            Assert.Equal(3, ((ParameterDetailsPage)FormsPlatform.CurrentPage).ViewModel.Id);
            Assert.IsType<HomePage>(((NavigationPage)Application.Current.MainPage).RootPage);
        }

        [Fact]
        public void PushKeysThatCannotOpenAPageGiveAPlainBannerOrNone()
        {
            AndroidHost.Launch();
            NotificationManager.ClearRecords();
            var service = new DeltaVFirebaseMessagingService();

            // A key differing from AlarmListId only in letter case still gives an alarm banner
            // whose intent carries ALARM_ID "4".
            service.OnMessageReceived(new RemoteMessage("sender", new Dictionary<string, string> { ["AlarmlistId"] = "4", ["AlarmDetail"] = "Level high" }));
            // A non-numeric list id gives a banner with the plain title and no ALARM_ID extra.
            service.OnMessageReceived(new RemoteMessage("sender", new Dictionary<string, string> { ["AlarmListId"] = "list", ["AlarmDetail"] = "Level low" }));
            // An item id of 0 posts no banner, since only two banners are expected.
            service.OnMessageReceived(new RemoteMessage("sender", new Dictionary<string, string> { ["WatchListItemId"] = "0", ["Detail"] = "Flow" }));

            var banners = NotificationManager.Posted.Select(posted => posted.Notification).ToList();
            Assert.Equal(new[] { ("DeltaV Mobile Alarm", "Level high", "4"), ("DeltaV Mobile", "Level low", null) },
                banners.Select(b => (b.ContentTitle, b.ContentText, b.ContentIntent.Intent.GetStringExtra("ALARM_ID"))));
        }

        internal static void LogIn(ServerHost server)
        {
            // Needs the login page to be current, or the cast throws.
            var vm = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() =>
            {
                vm.Username = "operator";
                vm.Password = "operator1";
                vm.Server = server.Address;
                ((ICommand)vm.LoginCommand).Execute(null);
            });
            // Any page other than Login counts, so a later page the login leads to also ends the
            // wait.
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is not Login);
        }
    }
}
