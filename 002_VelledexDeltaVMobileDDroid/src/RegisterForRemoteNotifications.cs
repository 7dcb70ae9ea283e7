/*
 * Registers the device's push token and identifier with the remote notification service. Nothing
 * is sent unless a token is present.
 */
using System;
using Splat;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Notifications;
using Velledex.DeltaVMobile.Models;

namespace Velledex.DeltaVMobile.D.Droid
{
    public class RegisterForRemoteNotifications : IRegisterForRemoteNotifications
    {
        public RegisterForRemoteNotifications()
        {
        }

        public void Register()
        {
            IDevice device = Locator.Current.GetService<IDevice>();
            // The id is fetched before the token check, so a first call creates and stores an id
            // even when no token exists yet.
            string phoneIdentifier = device.GetId();

            if (!string.IsNullOrEmpty(Notifications.DeltaVFirebaseIIDService.TOKEN))
            {
                var dataService = Locator.Current.GetService<IRemoteNotificationService>();
                DeviceNotificationsRegistrationModel notificationRegistrationModel = new DeviceNotificationsRegistrationModel
                {
                    DeviceToken = Notifications.DeltaVFirebaseIIDService.TOKEN,
                    Platform = "fcm",
                    PhoneIdentifier = phoneIdentifier
                };
                // The request runs on the thread pool and is not awaited. Register returns before
                // it finishes, and any exception stays inside that task.
                Task.Run(async () => await dataService.RegisterDeviceForRemoteNotifications(notificationRegistrationModel)).ConfigureAwait(false);
            }
        }
    }
}
