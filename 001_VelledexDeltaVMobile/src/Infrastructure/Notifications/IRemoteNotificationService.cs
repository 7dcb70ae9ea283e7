/*
 * Declares one asynchronous registration of a device for remote notifications that returns a bool
 * result.
 */
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Models;

namespace Velledex.DeltaVMobile.Infrastructure.Notifications
{
    public interface IRemoteNotificationService
    {
        Task<bool> RegisterDeviceForRemoteNotifications(DeviceNotificationsRegistrationModel deviceNotificationsRegistrationModel);
    }
}
