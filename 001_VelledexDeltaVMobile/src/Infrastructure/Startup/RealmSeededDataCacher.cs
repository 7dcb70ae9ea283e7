/*
 * Base for classes that seed the demo Realm store. InitializeDataIfNotCached always runs the
 * subclass's InitializeData, with no check for existing data. It then opens the store on a
 * background task and commits an empty write transaction, and completes only after that commit.
 */
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;
using Realms;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure.Startup
{
    public abstract class RealmSeededDataCacher
    {
        private readonly DemoDataRealmStore _store;

        protected RealmSeededDataCacher()
        {
            _store = Locator.Current.GetService<DemoDataRealmStore>();
        }

        public virtual async Task InitializeDataIfNotCached()
        {
            await InitializeData();

            await Task.Factory.StartNew(() => // background thread realm commits will cause UI thread realm instances to throw exceptions warning of stale data
            {
                using (var realm = _store.BeginQuery())
                {                    
                    using (var transaction = realm.BeginWrite())
                    {
                        transaction.Commit();
                    }
                }
            });
        }

        protected abstract Task InitializeData();
    }
}
