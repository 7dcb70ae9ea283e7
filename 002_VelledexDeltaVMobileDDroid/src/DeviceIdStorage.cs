/*
 * Gives the secure-storage base the device-identifier key and a fixed identifier for simulators.
 */
namespace Velledex.DeltaVMobile.D.Droid
{
    public class DeviceIdStorage : AndroidSecureStorage
    {
        public override string GetSimulatorValue()
        {
            return "9a9f04d0-97b8-4796-a4db-f04638fe3f23";
        }

        public override string GetKey()
        {
            return "VelledexDeltaVMobileId";
        }
    }
}
