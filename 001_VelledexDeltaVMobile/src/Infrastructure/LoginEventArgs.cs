/*
 * Carries whether a login attempt succeeded; the flag defaults to false.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public class LoginEventArgs
    {
        public bool IsSucessful { get; set; }

        public LoginEventArgs()
        {
        }
    }
}
