/*
 * Decides whether the app may start on this device and offers a way to stop it. ShouldStart always
 * allows a device that the registered IDeviceInfoWrapper reports as a simulator. On any other
 * device it refuses to start if any of the file, su or RootBeer checks succeeds.
 */
using System;

using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Utilities;

using Com.Scottyab.Rootbeer;

using Java.Lang;

using Splat;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class AndroidStartupCheck : AStartupCheck
    {
        public override void KillApp()
        {
            try
            {
                // Aborts only the calling thread, and any exception Abort throws is ignored.
                System.Threading.Thread.CurrentThread.Abort();
            }
            catch (System.Exception) { }
        }

        public override bool ShouldStart()
        {
            var shouldStart = true;

            if (!IsSimulator())
            {
                // The checks run in order and stop at the first hit, so su is only tried when none
                // of the listed paths exist.
                shouldStart = (!AreJbUtilsInstalled() && !CanExecuteSuCommand() && !IsRooted());
            }

            return shouldStart;
        }

        private bool IsSimulator()
        {
            var deviceInfo = Locator.Current.GetService<IDeviceInfoWrapper>();

            return deviceInfo.IsSimulator();
        }

        private bool AreJbUtilsInstalled()
        {
            return (System.IO.File.Exists("/bin/bash") || System.IO.File.Exists("/usr/sbin/sshd") || System.IO.File.Exists("/usr/sbin/ssh") ||
                    System.IO.File.Exists("/etc/apt"));
        }

        private bool CanExecuteSuCommand()
        {
            try
            {
                // The result is true as soon as Exec returns without throwing; the process's exit
                // status is not examined.
                Runtime.GetRuntime().Exec("su");
                return true;
            }
            catch
            {
            }

            return false;
        }

        private bool IsRooted()
        {
            var rootUtil = new RootBeer(Android.App.Application.Context);

            // Uses RootBeer's root checks without the BusyBox check.
            return rootUtil.IsRootedWithoutBusyBoxCheck;
        }
    }
}
