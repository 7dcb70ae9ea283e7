/*
 * Reads a string value from the app's manifest meta-data by key; the MetaData flag is what makes
 * the returned application info carry that bundle.
 */
using Android.App;
using Velledex.DeltaVMobile.Infrastructure;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class AndroidManifest : IAppPreference
    {
        public string Get(string key)
        {
            var appInfo = Application.Context.PackageManager.GetApplicationInfo(Application.Context.PackageName, Android.Content.PM.PackageInfoFlags.MetaData);
            var value = appInfo.MetaData.Get(key);
            return value.ToString();
        }
    }
}
