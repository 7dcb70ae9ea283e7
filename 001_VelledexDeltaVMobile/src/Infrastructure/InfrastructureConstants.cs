/*
 * String keys shared by infrastructure code; HttpClientService uses
 * SERVICE_BUS_AUTHORIZATION_HEADER as the header name for the relay token.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public class InfrastructureConstants
    {
        public const string RELAY_SECURE_STORAGE_KEY = "VelledexRelayConfiguration";
        public const string SERVICE_BUS_AUTHORIZATION_HEADER = "ServiceBusAuthorization";
        public const string LOGIN_INFO_STORAGE_KEY = "VelledexDeltaVLoginInformation";
    }
}
