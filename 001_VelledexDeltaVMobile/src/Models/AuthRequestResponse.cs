/*
 * Enumerates authentication outcomes. The values are numbered implicitly, starting with Success as
 * 0, so inserting or reordering members changes the numbers of every later member.
 */
namespace Velledex.DeltaVMobile.Models
{
    public enum AuthRequestResponse
    {
        Success,
        CredentialError,
        DeviceNotRegisteredToUserError,
        DevicePendingRegistrationError,
        ServerNotReachable,
        NoMobileLicenses,
        NotMobileUser,
        UnknownError,
        SystemLicenseError,
        LicenseExpiredError,
        InvalidAzureSendKey,
        AccountLocked,
        MaxRegistrationRequests,
        InvalidSSL
    }
}
