/*
 * A 100-wide, 1-high BoxView with 10 units of vertical margin, used as a divider.
 */
using Velledex.DeltaVMobile.Models;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class SeparatorLine : BoxView
    {

        public SeparatorLine() : base()
        {
            WidthRequest = 100;
            Margin = new Thickness(0, 10);
            HeightRequest = 1;
        }
    }
}
