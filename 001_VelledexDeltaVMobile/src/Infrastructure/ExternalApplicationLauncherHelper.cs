using System;
using System.Threading.Tasks;
using Splat;

namespace Velledex.DeltaVMobile.Infrastructure
{
    /// <summary>
    /// Opens a URI through the registered IExternalApplicationLauncher; when nothing on the device
    /// can open it, onError runs instead.
    /// </summary>
    public static class ExternalApplicationLauncherHelper
    {
        public static async Task LaunchUri(Uri uri, Func<Task> onError)
        {
            var launcher = Locator.Current.GetService<IExternalApplicationLauncher>();

            if (await launcher.CanOpenAsync(uri))
            {
                await launcher.OpenAsync(uri);
            }
            else if (onError != null)
            {
                await onError();
            }
        }
    }
}
