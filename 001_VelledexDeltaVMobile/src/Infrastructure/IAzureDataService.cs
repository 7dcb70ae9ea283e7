/*
 * Declares one asynchronous lookup that takes relay credentials and returns the relay data type
 * nested in AzureRelayModel.
 */
using Velledex.DeltaVMobile.Models;
using static Velledex.DeltaVMobile.Models.AzureRelayModel;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IAzureDataService
    {
        Task<AzureRelayData> GetAzureRelayData(AzureRelayCredentials hybridConnectionData);
    }
}
