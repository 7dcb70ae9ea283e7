/*
 * Turns canned watch list definitions into watch list JSON documents and stores each one in the
 * demo Realm store, which it gets from the Splat locator, keyed by the definition's id.
 * GenerateAndSaveWatchLists passes each definition to GenerateAndSaveList, which builds the
 * top-level document. BuildWatchListJson embeds one entity per detail from
 * BuildWatchListDetailJson. Each entity's parameters array comes from
 * BuildWatchItemParametersJson, which reads the matching role records back from the same store.
 * The JSON is assembled with string.Format templates, so literal braces are doubled and values are
 * inserted as they are.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Splat;

using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Utilities.Realm;

namespace Velledex.DeltaVMobile.CannedData.JsonGenerators
{
    [DefaultRegistration]
    public class CannedWatchListGenerator
    {
        /// <summary>
        /// The Select is deferred and Task.FromResult wraps it unevaluated, so nothing is built or
        /// saved until the caller enumerates the result, and each further enumeration builds and
        /// stores the lists again.
        /// </summary>
        public Task<IEnumerable<CannedWatchListDefinitionWithParameters>> GenerateAndSaveWatchLists(IEnumerable<CannedWatchListDefinitionWithParameters> definitions)
        {
            return Task.FromResult(definitions.Select(GenerateAndSaveList));
        }

        /// <summary>
        /// Builds the JSON before the create call and returns the same definition object, so the
        /// caller gets its inputs back once the record is stored.
        /// </summary>
        CannedWatchListDefinitionWithParameters GenerateAndSaveList(CannedWatchListDefinitionWithParameters definition)
        {
            var realmStore = Locator.Current.GetService<DemoDataRealmStore>();
            var json = BuildWatchListJson(definition);

            realmStore.Create<CannedWatchList>((list) => 
            {
                list.Id = definition.Definition.Id;
                list.Json = json;
            });

            return definition;
        }

        string BuildWatchListJson(CannedWatchListDefinitionWithParameters watchlist)
        {
            // Entities are joined with commas; with no details the join gives an empty string and
            // the template yields an empty entities array.
            var itemJson = watchlist.Details.Select(BuildWatchListDetailJson);
            var itemString = string.Join(",", itemJson);

            const string template = 
            @"
            {{
                ""class"": [ ""WatchList"" ],
                ""properties"": {{
                    ""id"": {0},
                    ""name"": ""{1}"",
                    ""moduleDescription"": ""{2}"",
                    ""primaryDecimalPoint"": 1
                }},
                ""entities"": [{3}]
            }}";

            return string.Format(template,
                                 watchlist.Definition.Id,
                                 watchlist.Definition.Name,
                                 watchlist.Definition.Description,
                                 itemString);
        }
        
        string BuildWatchListDetailJson(CannedParameterDetailDefintion detail)
        {
            // A null, empty or whitespace Conditions value falls back to Normal, which is written
            // into the quality field, e.g. a blank condition gives quality Normal.
            var condition = string.IsNullOrWhiteSpace(detail.Conditions) ? "Normal" : detail.Conditions;
            const string template = 
            @"
                {{
                    ""properties"":{{
                        ""index"" : {0},
                        ""id"": {1},
                        ""status"":""{2}"",
                        ""name"":""{3}"",
                        ""tagName"":""{4}"",
                        ""units"":""{5}"",
                        ""value"":""{6}"",
                        ""decimalPoint"": 1,
                        ""quality"":""{7}"",
                        ""hasActiveAlarm"": ""false"",
                        ""timestamp"":""{8}"",
                        ""hasActiveCustomNotification"": ""false"",
                        ""hasActiveAlarm"": ""false"",
                        ""alarmIcon"": null,
                        ""alarmState"":null,
                        ""trendTail"": [],
                        ""parameters"": [{9}]
                     }}
                }}";

            // The timestamp is the local time at generation, formatted by DateTime's default
            // ToString for the current culture.
            return string.Format(template,
                                 detail.Order,
                                 detail.Id,
                                 detail.Status,
                                 detail.Name,
                                 detail.TagName,
                                 detail.PrimaryUnits,
                                 detail.ProcessValue,
                                 condition,
                                 System.DateTime.Now,
                                 BuildWatchItemParametersJson(detail));
        }

        string BuildWatchItemParametersJson(CannedParameterDetailDefintion watchItemDefinition)
        {
            var realmStore = Locator.Current.GetService<DemoDataRealmStore>();
            // Without a registered store the parameters list is left empty, so the detail template
            // still yields an empty array.
            if(realmStore == null) 
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            using (var querySession = realmStore.BeginQuery()) 
            {
                // Roles are matched by DetailId to the detail's Id and sorted by Id, so the
                // emitted order is stable between runs.
                var items = querySession.All<CannedParameterDetailRole>().
                            Where(x => x.DetailId == watchItemDefinition.Id).
                            OrderBy(x => x.Id).
                            ToList();
                
                for(int index = 0; index < items.Count; index++) 
                {
                    var item = items[index];

                    sb.AppendLine("{");

                    sb.AppendLine(@"""path"": """ + item.Role + @""",");
                    sb.AppendLine(@"""hierarchyPath"": """ + watchItemDefinition.Hierarchy + @"""");

                    sb.Append("}");

                    // A comma follows every object except the last, e.g. three roles give two
                    // separators.
                    if (index < items.Count - 1) 
                    {
                        sb.AppendLine(",");
                    }
                }
            }

            return sb.ToString();
        }

    }
}
