using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Shows or hides a page's navigation bar for its orientation, only when that changes it.
    /// </summary>
    public static class LandscapeViewHelper
    {
        public static void SetTitleBarVisibilityIfNeccessary(Page page, bool isVisible)
        {
            if (NavigationPage.GetHasNavigationBar(page) != isVisible)
            {
                NavigationPage.SetHasNavigationBar(page, isVisible);
            }
        }
    }
}
