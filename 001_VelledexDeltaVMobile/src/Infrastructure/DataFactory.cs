/*
 * Chooses the data source on each call: a CannedDataService while Config reports demo mode,
 * otherwise an ApiDataService.
 */
using Splat;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class DataFactory : IDataFactory
    {
        public IDataService GetDataService()
        {
            if (Locator.Current.GetService<Config>().IsInDemoMode)
            {
                return new CannedDataService();
            }
            return new ApiDataService();
        }
    }
}
