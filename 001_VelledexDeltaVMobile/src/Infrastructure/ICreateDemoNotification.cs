/*
 * Declares one parameterless, synchronous operation that creates a demo notification.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface ICreateDemoNotification 
    {
        void CreateDemoNotification();
    }
}
