using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    /// <summary>
    /// List view whose Android renderer restarts pull-to-refresh when a drag turns upward.
    /// </summary>
    public class CustomListView : ListView
    {
    }
}
