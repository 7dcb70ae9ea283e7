/*
 * Pairs a platform name and device token with the phone identifier.
 */
namespace Velledex.DeltaVMobile.Models
{
    public class DeviceNotificationsRegistrationModel
    {
        public string Platform { get; set; }
        public string DeviceToken { get; set; }
        public string PhoneIdentifier { get; set; }
    }
}
