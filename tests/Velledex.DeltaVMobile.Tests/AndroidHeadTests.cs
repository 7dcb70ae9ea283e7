using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.Views;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using NotificationManager = Android.App.NotificationManager;

namespace Velledex.DeltaVMobile.Tests
{
    public class AndroidHeadTests
    {
        [Fact]
        public void TheDemoNotificationFromNotificationSettingsOpensAlarmListOne()
        {
            var activity = LaunchSeeded();
            NotificationManager.ClearRecords();
            try
            {
                var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
                FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
                var preferences = OpenPreferences();
                TapRow(preferences, "Notifications");
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is NotificationSettings);

                var settings = (NotificationSettings)FormsPlatform.CurrentPage;
                FormsPlatform.RunOnMainThread(() => ((IButtonController)settings.FindByName<Button>("TriggerDemoNotification")).SendClicked());
                var banner = NotificationManager.Posted.Single().Notification;
                Assert.Equal("DeltaV Mobile Alarm", banner.ContentTitle);

                // Tapped from the notification shade while the app is in the background.
                FormsPlatform.RunOnMainThread(() =>
                {
                    activity.PerformPause();
                    activity.PerformStop();
                    activity.PerformNewIntent(banner.ContentIntent.Intent);
                    activity.PerformStart();
                    activity.PerformResume();
                });
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is AlarmListPage);

                Assert.Equal(1, ((AlarmListPage)FormsPlatform.CurrentPage).ViewModel.AlarmListId);
                Assert.True(Config.GetInstance().IsInDemoMode);
                Assert.Equal(0, activity.RecreateCount);
            }
            finally
            {
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        [Fact]
        public void PreferencesOpenFeedbackAndSupportShowTheDeviceAndLogOut()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch();
            PushTests.LogIn(server);
            var opened = Launcher.OpenedUris.Count;

            var preferences = OpenPreferences();
            var device = Locator.Current.GetService<IDevice>();
            Assert.Equal(device.GetAppVersion(), preferences.ViewModel.Version);
            Assert.Equal(device.GetId(), preferences.ViewModel.DeviceId);
            Assert.DoesNotContain(preferences.ViewModel.PreferencesLinkViewModels, link => link.LinkName == "Notifications");

            TapRow(preferences, "Send Feedback");
            TapRow(preferences, "Support Page");
            AndroidHost.WaitFor(() => Launcher.OpenedUris.Count == opened + 2);
            var mail = Uri.UnescapeDataString(Launcher.OpenedUris[opened].ToString());
            Assert.StartsWith("mailto:feedback@mobile.example", mail);
            Assert.Contains($"Device: {device.GetDeviceType()}\nOS: {device.GetOsVersion()}\nVersion: {device.GetAppVersion()}", mail);
            Assert.Equal("support.example", Launcher.OpenedUris[opened + 1].Host);

            FormsPlatform.RunOnMainThread(() => ((ICommand)preferences.ViewModel.LogoutCommand).Execute(null));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Login);
            Assert.Null(Config.GetInstance().AuthToken);
        }

        [Fact]
        public void WhenNothingCanOpenTheLinksAnAlertSaysSo()
        {
            LaunchSeeded();
            var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
            var preferences = OpenPreferences();
            Launcher.CanOpen = false;
            try
            {
                TapRow(preferences, "Send Feedback");
                AndroidHost.WaitFor(() => FormsPlatform.Alerts.Any());
                TapRow(preferences, "Support Page");
                AndroidHost.WaitFor(() => FormsPlatform.Alerts.Count() == 2);

                Assert.Equal(new[] { "Unable to Send Feedback", "Unable to view Support Page" }, FormsPlatform.Alerts.Select(alert => alert.Title));
            }
            finally
            {
                Launcher.CanOpen = true;
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        /// <summary>
        /// AndroidHost.Launch waits for the demo home list, which the last launch's data still holds while this launch
        /// seeds anew, so the store is emptied first; the launch intent is handled once seeding ends.
        /// </summary>
        internal static MainActivity LaunchSeeded()
        {
            Locator.Current.GetService<DemoDataRealmStore>()?.DeleteStore();
            var activity = AndroidHost.Launch();
            Thread.Sleep(100);
            FormsPlatform.Flush();
            return activity;
        }

        private static Preferences OpenPreferences()
        {
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            var home = (HomePage)FormsPlatform.CurrentPage;
            FormsPlatform.RunOnMainThread(() => ((IMenuItemController)home.ToolbarItems.Single()).Activate());
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Preferences);
            return (Preferences)FormsPlatform.CurrentPage;
        }

        private static void TapRow(Preferences preferences, string name)
        {
            var list = preferences.FindByName<ListView>("PreferencesList");
            var index = preferences.ViewModel.PreferencesLinkViewModels.ToList().FindIndex(link => link.LinkName == name);
            FormsPlatform.RunOnMainThread(() => list.NotifyRowTapped(index, null));
        }
    }
}
