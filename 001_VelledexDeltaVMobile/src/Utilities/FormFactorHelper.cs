using Splat;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Small screens (under 600 device-independent units high) get tighter layouts.
    /// </summary>
    public static class FormFactorHelper
    {
        private const double SmallFormFactorHeight = 600;

        public static bool SmallFormFactor =>
            Locator.Current.GetService<IDeviceInfoWrapper>().GetDeviceHeight() < SmallFormFactorHeight;
    }
}
