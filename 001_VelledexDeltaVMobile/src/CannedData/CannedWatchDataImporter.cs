/*
 * Loads the canned watch-list data from CSV manifest resources in the given assembly, and saves
 * each set through its generator. Parameter details are imported first, then detail roles and
 * notifications, then the watch lists. Details are grouped by ListId and attached to the list with
 * the matching Id, ordered by their Order value. The reader and the generators are resolved once
 * from Splat's Locator when the instance is built.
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
    [DefaultRegistration]
    public class CannedWatchDataImporter
    {
        private readonly CannedDataDefinitionReader _reader;
        private readonly CannedParameterDetailGenerator _detailGenerator;
        private readonly CannedParameterDetailNotificationGenerator _notificationGenerator;
        private readonly CannedParameterDetailRoleGenerator _roleGenerator;
        private readonly CannedWatchListGenerator _listGenerator;

        public CannedWatchDataImporter()
        {
            _reader = Locator.Current.GetService<CannedDataDefinitionReader>();
            _detailGenerator = Locator.Current.GetService<CannedParameterDetailGenerator>();
            _roleGenerator = Locator.Current.GetService<CannedParameterDetailRoleGenerator>();
            _notificationGenerator = Locator.Current.GetService<CannedParameterDetailNotificationGenerator>();
            _listGenerator = Locator.Current.GetService<CannedWatchListGenerator>();
        }

        public async Task<List<CannedWatchListDefinitionWithParameters>> ImportAndSaveWatchData(Assembly assembly)
        {
            // Only the details feed the list step. The role and notification imports are awaited
            // for their saving alone, and their returned lists are discarded.
            var details = await ImportAndSaveWatchListDetail(assembly);
            await ImportAndSaveWatchListDetailRoles(assembly);
            await ImportAndSaveWatchListDetailNotifications(assembly);
            return await ImportAndSaveWatchListsAsync(assembly, details);
        }

        private async Task<List<CannedParameterDetailDefintion>> ImportAndSaveWatchListDetail(Assembly assembly)
        {
            var definitions = await _reader.ImportCannedDataDefinitionAsync<CannedParameterDetailDefintion>(assembly, FullFileName("watch_parameter_details.csv"));
            return (await _detailGenerator.GenerateAndSaveWatchDetails(definitions)).ToList();
        }

        private async Task<List<CannedParameterDetailNotificationDefinition>> ImportAndSaveWatchListDetailNotifications(Assembly assembly)
        {
            var definitions = await _reader.ImportCannedDataDefinitionAsync<CannedParameterDetailNotificationDefinition>(assembly, FullFileName("watch_parameter_detail_notifications.csv"));
            return (await _notificationGenerator.GenerateAndSaveWatchNotifications(definitions)).ToList();
        }

        private async Task<List<CannedParameterDetailRoleDefintion>> ImportAndSaveWatchListDetailRoles(Assembly assembly)
        {
            var definitions = await _reader.ImportCannedDataDefinitionAsync<CannedParameterDetailRoleDefintion>(assembly, FullFileName("watch_parameter_detail_roles.csv"));
            return (await _roleGenerator.GenerateAndSaveWatchRoles(definitions)).ToList();
        }

        private async Task<List<CannedWatchListDefinitionWithParameters>> ImportAndSaveWatchListsAsync(Assembly assembly, IEnumerable<CannedParameterDetailDefintion> parameterDetails)
        {
            var watchDefinitions = await _reader.ImportCannedDataDefinitionAsync<CannedWatchListDefinition>(assembly, FullFileName("watch_lists.csv"));
            // Grouping by ListId gives one entry per list. Details whose ListId matches no watch
            // list are left out of every list.
            var groupedParams = parameterDetails.GroupBy(a => a.ListId).ToDictionary(a => a.Key);
            var definitionsWithParams = new List<CannedWatchListDefinitionWithParameters>();
            foreach (var w in watchDefinitions)
            {
                // A list without details gets an empty Details list. Details are sorted by Order,
                // so for example Orders 3, 1, 2 are stored as 1, 2, 3.
                var wparams = (groupedParams.ContainsKey(w.Id)) ? groupedParams[w.Id] : Enumerable.Empty<CannedParameterDetailDefintion>();
                definitionsWithParams.Add(new CannedWatchListDefinitionWithParameters
                {
                    Definition = w,
                    Details = wparams.OrderBy(d => d.Order).ToList()
                });
            }
            
            return (await _listGenerator.GenerateAndSaveWatchLists(definitionsWithParams)).ToList();
        }

        private static string FullFileName(string fileName)
        {
            // The same naming scheme as the alarm importer, so "watch_lists.csv" becomes
            // "Velledex.DeltaVMobile.Resources.CannedData.watch_lists.csv".
            return $"{nameof(Velledex)}.{nameof(DeltaVMobile)}.Resources.CannedData.{fileName}";
        }
    }
}
