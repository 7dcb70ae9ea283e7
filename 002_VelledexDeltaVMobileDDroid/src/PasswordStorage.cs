/*
 * Gives the secure-storage base the password key; simulators get the fixed value without storage.
 */
namespace Velledex.DeltaVMobile.D.Droid
{
    public class PasswordStorage : AndroidSecureStorage
    {
        public override string GetSimulatorValue()
        {
            return "";
        }

        public override string GetKey()
        {
            return "VelledexDeltaVPassword";
        }
    }
}
