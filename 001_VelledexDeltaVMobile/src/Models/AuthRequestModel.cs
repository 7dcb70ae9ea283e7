/*
 * Holds the username and password together with a phone identifier and its type.
 */
namespace Velledex.DeltaVMobile.Models
{
    /// <summary>
    /// Used For Login request to Viewport
    /// </summary>
    public class AuthRequestModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string PhoneIdentifier { get; set; }
        public string PhoneIdentifierType { get; set; }
    }
}
