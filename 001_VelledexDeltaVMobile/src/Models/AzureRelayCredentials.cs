/*
 * Carries the relay namespace, the connection name, the address, user credentials, the phone
 * identifier and the key sent in a login response.
 */
namespace Velledex.DeltaVMobile.Models
{
    /// Model to parse Viewport login response contents
    public class AzureRelayCredentials
    {
        public string HcNamespace { get; set; }
        public string HcNamespaceConcat { get; set; }
        public string HcName { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string PhoneIdentifier { get; set; }
        public string PhoneIdentifierType { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Defaults to "SendKey" when the response leaves it unset.
        /// </summary>
        public string KeyName { get; set; } = "SendKey";
    }
}
