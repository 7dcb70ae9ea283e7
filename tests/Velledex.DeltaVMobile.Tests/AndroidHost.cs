using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Reactive.Disposables;
using Android.Content;
using Velledex.DeltaVMobile.Infrastructure;
using Xamarin.Essentials;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velledex.DeltaVMobile.Tests
{
    /// <summary>
    /// Android's part in the tests: launches MainActivity and runs its lifecycle on the main thread.
    /// </summary>
    public static class AndroidHost
    {
        public static MainActivity Launch(Intent intent = null)
        {
            FormsPlatform.Install();
            FormsPlatform.ClearAlerts();
            // A launch in a new process finds no demo data and a fresh Config; this one must also
            // wait for its own seeding.
            new DemoDataRealmStore().DeleteStore();
            var config = Config.GetInstance();
            config.TurnOffDemoMode();
            config.AuthToken = null;
            config.ShareViewUrl = "";
            // MainActivity clears this when it has handled a plain launch intent, after seeding.
            config.IsNotification = intent == null;
            config.NotificationAlarmListId = 0;
            config.NotificationWatchListItemId = 0;
            var activity = new MainActivity();
            if (intent != null)
            {
                activity.Intent = intent;
            }

            FormsPlatform.RunOnMainThread(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });

            // The seeding goes on after a test that does not wait for it, into the next launch.
            WaitFor(() => Locator.Current.GetService<DemoDataRealmStore>().Any<CannedHomeList>());
            // The launch intent is handled after seeding; in demo mode a plain launch intent
            // pops to the root page, so a test acts only once it has been handled.
            if (intent == null)
            {
                WaitFor(() => !config.IsNotification);
            }
            else
            {
                Thread.Sleep(500);
            }
            FormsPlatform.Flush();
            return activity;
        }

        /// <summary>
        /// The app keeps logins in the device's secure storage only on a physical device, and a
        /// physical device here shows signs of root and is refused at start (StartTests): the app is
        /// started as on the emulator and runs on a physical device from then on. Disposing goes back
        /// to the emulator with the stored logins and device id gone.
        /// </summary>
        public static IDisposable UsePhysicalDevice()
        {
            DeviceInfo.DeviceType = DeviceType.Physical;
            return Disposable.Create(() =>
            {
                DeviceInfo.DeviceType = DeviceType.Virtual;
                SecureStorage.SetAsync(InfrastructureConstants.LOGIN_INFO_STORAGE_KEY, "");
                SecureStorage.SetAsync(new DeviceIdStorage().GetKey(), "");
            });
        }

        /// <summary>
        /// Waits until the condition holds, letting the main thread run. The condition is read on
        /// the main thread, between two pieces of its work, as the user would see the screen.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!FormsPlatform.RunOnMainThread(condition))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds),
                    $"timed out on {FormsPlatform.CurrentPage}; alerts: {string.Join(" | ", FormsPlatform.Alerts.Select(alert => alert.Message))}; errors: {string.Join(" | ", FormsPlatform.Errors)}");
                FormsPlatform.Flush();
                Thread.Sleep(50);
            }
        }
    }
}
