/*
 * Runs the check that subclasses supply, and on failure swaps in a blank page, shows the
 * rooted-device alert on the main thread, and calls KillApp once the alert is dismissed.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile
{
    public abstract class AStartupCheck
    {
        public abstract bool ShouldStart();
        public abstract void KillApp();

        public bool PerformStartupCheck()  
        {
            var shouldStart = ShouldStart();

            if (!shouldStart)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Application.Current.MainPage = new Page();
                    await Application.Current.MainPage.DisplayAlert(
                        "Rooted Device Detected", 
                        "DeltaV Mobile does not support rooted devices. If you wish to run DeltaV Mobile, use a non-rooted device.",
                        "OK"
                        );
                    KillApp();
                });
            }

            // The result returns at once, while the alert and KillApp run later on the main
            // thread.
            return shouldStart;
        }
    }
}
