/*
 * Declares one operation that sets the orientation to portrait.
 */
namespace Velledex.DeltaVMobile.Infrastructure.Startup
{
    public interface IOrientationHelper
    {
        void SetPortrait();
    }
}
