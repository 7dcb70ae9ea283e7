/*
 * Keeps one process-wide timestamp of when the app last came to the foreground. OnStart and
 * OnResume both overwrite it, and OnSleep leaves it untouched.
 */
using System;

namespace Velledex.DeltaVMobile.Utilities
{
    public static class AppRuntimeGlobals
    {
        /// <summary>
        /// call when application is launched
        /// </summary>
        public static void OnStart()
        {
            // Until this runs, LocalLaunchTime holds default(DateTime).
            LocalLaunchTime = DateTime.Now;
        }

        /// <summary>
        /// call when application is resumed
        /// </summary>
        public static void OnResume()
        {
            // Resuming resets the value too, so it measures time since the latest resume rather
            // than since the first launch. The UTC form is converted from it on every read.
            LocalLaunchTime = DateTime.Now;
        }

        /// <summary>
        /// call when application goes into background
        /// </summary>
        public static void OnSleep()
        {
        }

        /// <summary>
        /// gets the time the application was last launched in local time
        /// </summary>
        public static DateTime LocalLaunchTime { get; private set; }

        /// <summary>
        /// gets the time the application was last launched in UTC
        /// </summary>
        public static DateTime UtcLaunchTime { get { return LocalLaunchTime.ToUniversalTime(); } }
    }
}
