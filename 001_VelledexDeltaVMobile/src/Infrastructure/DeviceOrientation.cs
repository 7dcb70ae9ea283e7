/*
 * Holds a single settable Orientation value and has no logic of its own.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public class DeviceOrientation
    {
        public Orientation Orientation { get; set; }
    }
}
