/*
 * Thin adapter that forwards both calls straight to the Xamarin.Essentials Launcher, so the static
 * Launcher API is reachable through the IExternalApplicationLauncher interface.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class ExternalApplicationLauncher : IExternalApplicationLauncher
    {
        public Task<bool> CanOpenAsync(Uri uri)
        {
            return Launcher.CanOpenAsync(uri);
        }

        public Task OpenAsync(Uri uri)
        {
            return Launcher.OpenAsync(uri);
        }
    }
}
