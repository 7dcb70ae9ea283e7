using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Sizes a detail page's trend chart for the orientation: in landscape the chart takes the
    /// screen height less the scroll view's padding (which keeps room for the toolbar), and back
    /// in portrait it gets the height it had before.
    /// </summary>
    public class ChartHeightHelper : IEnableLogger
    {
        private readonly IDeviceInfoWrapper _deviceInfo;
        private double? _portraitHeight;

        public ChartHeightHelper(IDeviceInfoWrapper deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }

        /// <summary>
        /// The padding of the page's scroll view.
        /// </summary>
        public Thickness Thickness { get; set; }

        public void ChartHeightRequest(LayoutRequest request, DvSciChart chart, string pageName)
        {
            if (request.NewOrientation == Orientation.Landscape)
            {
                // Only the first landscape request keeps the portrait height, so a repeated one
                // does not store the landscape height in its place.
                if (_portraitHeight == null)
                {
                    _portraitHeight = chart.HeightRequest;
                }

                chart.HeightRequest = _deviceInfo.GetDeviceHeight() - Thickness.VerticalThickness;
            }
            else if (_portraitHeight != null)
            {
                chart.HeightRequest = _portraitHeight.Value;
                _portraitHeight = null;
            }

            this.Log().Debug($"{pageName}: chart height {chart.HeightRequest} in {request.NewOrientation}");
        }
    }
}
