/*
 * Fills the demo Realm store from JSON resources embedded in the given assembly. InitializeData is
 * invoked by the base class's InitializeDataIfNotCached. It imports watch lists, then alarm lists,
 * and each import saves its own data. The home list is then generated from both results, so it can
 * only be built once both imports have finished.
 */
using Velledex.DeltaVMobile.CannedData;
using Velledex.DeltaVMobile.CannedData.JsonGenerators;
using Newtonsoft.Json;
using Realms;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure.Startup
{
    public class CannedDataBootstrapper : RealmSeededDataCacher
    {
        private readonly Assembly _assembly;

        private readonly CannedAlarmDataImporter _alarmImporter;
        private readonly CannedWatchDataImporter _watchImporter;

        private readonly CannedHomeListGenerator _homeListGenerator;

        public CannedDataBootstrapper(Assembly assembly)
        {
            _assembly = assembly;
            _alarmImporter = new CannedAlarmDataImporter();
            _watchImporter = new CannedWatchDataImporter();
            _homeListGenerator = new CannedHomeListGenerator();
        }

        protected override async Task InitializeData()
        {
            // parse from JSON resources, save to Realm
            var watchLists = await _watchImporter.ImportAndSaveWatchData(_assembly);
            // Awaited after the watch import, so the two imports run one after the other rather
            // than concurrently.
            var alarmLists = await _alarmImporter.ImportAndSaveAlarmData(_assembly);
            
            // manually generate home list combining watchlist parameter counts and alarmlist alarm statistics
            _homeListGenerator.GenerateAndSaveHomeList(watchLists, alarmLists);
        }
    }
}
