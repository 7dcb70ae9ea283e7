/*
 * Exposes Xamarin.Essentials device and display information through IDeviceInfoWrapper; every
 * member except the height returns an Essentials value unchanged.
 */
using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.Utilities
{
    public class DeviceInfoWrapper : IDeviceInfoWrapper
    {
        /// <summary>
        /// Height of the main display in device-independent units.
        /// </summary>
        public double GetDeviceHeight()
        {
            var display = DeviceDisplay.MainDisplayInfo;
            // Pixels divided by density give device-independent units. For example, 2400 pixels at
            // density 3 gives 800.
            return display.Height / display.Density;
        }

        public DeviceIdiom GetDeviceType() => DeviceInfo.Idiom;

        public DevicePlatform GetDevicePlatform() => DeviceInfo.Platform;

        public string GetOSVersion() => DeviceInfo.VersionString;

        public string GetManufacturer() => DeviceInfo.Manufacturer;

        public string GetModel() => DeviceInfo.Model;

        public bool IsSimulator() => DeviceInfo.DeviceType == DeviceType.Virtual;
    }
}
