using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Models;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// The server describes a failed login with the display name of a LoginFailure. No description
    /// means the server gave no answer of its own, so it is taken as not reachable.
    /// </summary>
    public class ErrorDescriptionInterpreter : IErrorDescriptionInterpreter
    {
        public AuthRequestResponse InterpretErrorDescription(string errorDescription)
        {
            if (string.IsNullOrWhiteSpace(errorDescription))
            {
                return AuthRequestResponse.ServerNotReachable;
            }

            if (errorDescription == LoginFailure.InvalidCredentials.DisplayName) return AuthRequestResponse.CredentialError;
            if (errorDescription == LoginFailure.ServerCommunicationError.DisplayName) return AuthRequestResponse.ServerNotReachable;
            if (errorDescription == LoginFailure.NoMobileLicenses.DisplayName) return AuthRequestResponse.NoMobileLicenses;
            if (errorDescription == LoginFailure.NotMobileUser.DisplayName) return AuthRequestResponse.NotMobileUser;
            if (errorDescription == LoginFailure.SystemLicenseInvalid.DisplayName) return AuthRequestResponse.SystemLicenseError;
            if (errorDescription == LoginFailure.LicenseExpired.DisplayName) return AuthRequestResponse.LicenseExpiredError;
            if (errorDescription == LoginFailure.AccountLocked.DisplayName) return AuthRequestResponse.AccountLocked;
            if (errorDescription == LoginFailure.MaxRegistrationRequests.DisplayName) return AuthRequestResponse.MaxRegistrationRequests;

            return AuthRequestResponse.UnknownError;
        }
    }
}
