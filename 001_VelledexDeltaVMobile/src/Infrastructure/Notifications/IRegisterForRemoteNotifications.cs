/*
 * Declares one synchronous, parameterless call that registers for remote notifications.
 */
namespace Velledex.DeltaVMobile.Infrastructure.Notifications
{
    public interface IRegisterForRemoteNotifications
    {
        void Register();
    }
}
