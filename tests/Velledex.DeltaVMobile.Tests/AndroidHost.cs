using System;
using System.Diagnostics;
using System.Threading;
using Android.Content;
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
        public static MainActivity Launch(Intent intent = null, bool waitForDemoData = true)
        {
            FormsPlatform.Install();
            FormsPlatform.ClearAlerts();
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

            if (waitForDemoData)
            {
                WaitFor(() => Locator.Current.GetService<DemoDataRealmStore>().Any<CannedHomeList>());
            }
            FormsPlatform.Flush();
            return activity;
        }

        /// <summary>
        /// Waits until the condition holds, letting the main thread run.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out waiting");
                FormsPlatform.Flush();
                Thread.Sleep(50);
            }
        }
    }
}
