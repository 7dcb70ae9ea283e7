using Velledex.DeltaVMobile.Infrastructure;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// What a page hands the layout helpers on an orientation change: the old and new orientation
    /// and the StackLayout holding the page's content.
    /// </summary>
    public class LayoutRequest
    {
        public Orientation NewOrientation { get; set; }

        public Orientation OldOrientation { get; set; }

        public StackLayout ContentWrapper { get; set; }
    }
}
