/*
 * Base page that turns on the iOS safe-area layout and, on Android only, gives the page Title to
 * an ICustomActionBar service found through Splat's Locator each time the page appears.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Velledex.DeltaVMobile.Custom
{
    public class BaseContentPage : ContentPage
    {
        public BaseContentPage()
        {
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            SetPageTitle();
        }

        /// <summary>
        /// Public so a page can refresh the action bar after changing Title; does nothing when no
        /// ICustomActionBar is registered.
        /// </summary>
        public void SetPageTitle()
        {
            ICustomActionBar actionBar = Locator.Current.GetService<ICustomActionBar>();

            if (actionBar == null)
            {
                return;
            }

            actionBar.SetTitleActionBar(Title);
        }
    }
}
