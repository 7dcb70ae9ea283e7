/*
 * Holds a relay authorization flag and namespace, plus nested connection credentials.
 */
namespace Velledex.DeltaVMobile.Models
{
    /// Model to parse Viewport login response contents
    public class VelledexRelayCredentials
    {
        public bool IsRelayAuthorized { get; set; }
        public string RelayNamespace { get; set; }
        public AzureRelayCredentials ApiRelayCredentials { get; set; }
    }
}
