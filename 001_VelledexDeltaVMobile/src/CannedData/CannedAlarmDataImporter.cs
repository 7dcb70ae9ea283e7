/*
 * Loads the canned alarm data from CSV files embedded as manifest resources in the given assembly,
 * and passes each set to a generator that saves it. Annunciated alarms and suppressed alarms are
 * imported first. The alarm-list step then groups those alarms by ListId and attaches each group
 * to the list definition whose Id matches. The reader and the three generators are resolved once
 * from Splat's Locator in the constructor and reused for every import.
 */
using Velledex.DeltaVMobile.CannedData.JsonGenerators;
using Velledex.DeltaVMobile.CannedData.Models;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.CannedData
{
    public class CannedAlarmDataImporter
    {
        private readonly CannedDataDefinitionReader _reader;
        private readonly CannedAlarmListGenerator _listGenerator;
        private readonly CannedAnnunciatedAlarmGenerator _annunciatedGenerator;
        private readonly CannedSuppressedAlarmGenerator _suppressedGenerator;

        public CannedAlarmDataImporter()
        {
            // Resolved here once, so every import call on this instance shares the same reader and
            // generators.
            _reader = Locator.Current.GetService<CannedDataDefinitionReader>();
            _listGenerator = Locator.Current.GetService<CannedAlarmListGenerator>();
            _annunciatedGenerator = Locator.Current.GetService<CannedAnnunciatedAlarmGenerator>();
            _suppressedGenerator = Locator.Current.GetService<CannedSuppressedAlarmGenerator>();
        }

        public async Task<List<CannedAlarmListDefinitionWithAlarms>> ImportAndSaveAlarmData(Assembly assembly)
        {
            // The order matters. The list step needs the alarms as the generators returned them,
            // not the raw CSV rows.
            var annAlarms = await ImportAndSaveAnnunciatedAlarmsAsync(assembly);
            var supAlarms = await ImportAndSaveSuppressedAlarms(assembly);
            return await ImportAndSaveAlarmListsAsync(assembly, annAlarms, supAlarms);
        }

        private async Task<List<CannedAnnunciatedAlarmDefinition>> ImportAndSaveAnnunciatedAlarmsAsync(Assembly assembly)
        {
            var annAlarmDefinitions = await _reader.ImportCannedDataDefinitionAsync<CannedAnnunciatedAlarmDefinition>(assembly, FullFileName("ann_alarms.csv"));
            return (await _annunciatedGenerator.GenerateAndSaveAlarmsAsync(annAlarmDefinitions)).ToList();
        }

        private async Task<List<CannedSuppressedAlarmDefinition>> ImportAndSaveSuppressedAlarms(Assembly assembly)
        {
            var supAlarmDefinitions = await _reader.ImportCannedDataDefinitionAsync<CannedSuppressedAlarmDefinition>(assembly, FullFileName("sup_alarms.csv"));
            return (await _suppressedGenerator.GenerateAndSaveAlarms(supAlarmDefinitions)).ToList();
        }

        private async Task<List<CannedAlarmListDefinitionWithAlarms>> ImportAndSaveAlarmListsAsync(Assembly assembly, IEnumerable<CannedAnnunciatedAlarmDefinition> annAlarms, IEnumerable<CannedSuppressedAlarmDefinition> supAlarms)
        {
            var listDefinitions = await _reader.ImportCannedDataDefinitionAsync<CannedAlarmListDefinition>(assembly, FullFileName("alarm_lists.csv"));

            // Each dictionary value is the whole group of alarms sharing one ListId, so keys
            // cannot repeat. Alarms whose ListId matches no list Id are never attached to any
            // list.
            var listAnnAlarms = annAlarms.GroupBy(a => a.ListId).ToDictionary(a => a.Key);
            var listSupAlarms = supAlarms.GroupBy(a => a.ListId).ToDictionary(a => a.Key);

            var definitionsWithAlarms = new List<CannedAlarmListDefinitionWithAlarms>();
            foreach (var listDefinition in listDefinitions)
            {
                // A list with no alarms gets an empty sequence instead of a missing key. For
                // example, list Id 4 with only suppressed alarms ends up with an empty
                // AnnunciatedAlarms list.
                var annunciatedAlarms = (listAnnAlarms.ContainsKey(listDefinition.Id)) ? listAnnAlarms[listDefinition.Id] : Enumerable.Empty<CannedAnnunciatedAlarmDefinition>();
                var suppressedAlarms = (listSupAlarms.ContainsKey(listDefinition.Id)) ? listSupAlarms[listDefinition.Id] : Enumerable.Empty<CannedSuppressedAlarmDefinition>();

                definitionsWithAlarms.Add(new CannedAlarmListDefinitionWithAlarms
                {
                    Definition = listDefinition,
                    AnnunciatedAlarms = annunciatedAlarms.ToList(),
                    SuppressedAlarms = suppressedAlarms.ToList()
                });
            }

            // The caller receives the generator's output, not the definitionsWithAlarms built
            // above.
            return (await _listGenerator.GenerateAndSaveAlarmLists(definitionsWithAlarms)).ToList();
        }

        /// <summary>
        /// Manifest resource names are the default namespace plus folder path joined by dots, so
        /// "ann_alarms.csv" becomes "Velledex.DeltaVMobile.Resources.CannedData.ann_alarms.csv".
        /// </summary>
        private static string FullFileName(string fileName)
        {
            // Here nameof yields only the simple identifiers "Velledex" and "DeltaVMobile", so
            // renaming those namespaces changes the resource names looked up.
            return $"{nameof(Velledex)}.{nameof(DeltaVMobile)}.Resources.CannedData.{fileName}";
        }
    }
}
