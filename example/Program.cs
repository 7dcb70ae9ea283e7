using System;
using System.Threading;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;
using Xamarin.Forms.Platform.Android;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            FormsPlatform.Install();
            var activity = new MainActivity();
            FormsPlatform.RunOnMainThread(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            while (!Locator.Current.GetService<DemoDataRealmStore>().Any<CannedHomeList>()) Thread.Sleep(100);
            FormsPlatform.Flush();
            var page = FormsPlatform.CurrentPage;
            Console.WriteLine($"{page?.GetType().Name} '{page?.Title}'");
            foreach (var a in FormsPlatform.Alerts) Console.WriteLine($"alert: {a.Title} / {a.Message}");
            foreach (var e in FormsPlatform.Errors) Console.WriteLine($"error: {e}");
        }
    }
}
