/*
 * Declares device information reads using Xamarin.Essentials types: height, idiom, platform, OS
 * version, manufacturer, model and a simulator check.
 */
using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.Utilities
{
    public interface IDeviceInfoWrapper
    {
        double GetDeviceHeight();
        DeviceIdiom GetDeviceType();
        DevicePlatform GetDevicePlatform();
        string GetOSVersion();
        string GetManufacturer();
        string GetModel();
        bool IsSimulator();
    }
}
