/*
 * Declares the login contract: a credential request yields an AuthRequestResponse outcome,
 * alongside device registration, a synchronous logged-in check and an asynchronous log out.
 */
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Models;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IAuthService
    {
        Task<AuthRequestResponse> Request(string username, string password);

        Task<bool> RequestDeviceRegistration(DeviceRegistrationModel deviceRegistrationModel);
        bool IsUserLoggedIn();
        Task LogOut();
    }
}
