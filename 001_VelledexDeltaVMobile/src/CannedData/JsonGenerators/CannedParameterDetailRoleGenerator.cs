/*
 * Stores each canned parameter-role definition as a CannedParameterDetailRole record holding its
 * DetailId, Order, Role, chart bounds and a ParameterRole JSON template. GenerateAndSaveWatchRoles
 * maps the list lazily through GenerateAndSaveRole, which resolves the DemoDataRealmStore for each
 * definition. Records are created only as the returned sequence is enumerated, once per
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;

namespace Velledex.DeltaVMobile.CannedData.JsonGenerators
{
    [DefaultRegistration]
    public class CannedParameterDetailRoleGenerator
    {
        public async Task<IEnumerable<CannedParameterDetailRoleDefintion>> GenerateAndSaveWatchRoles(List<CannedParameterDetailRoleDefintion> definitions)
        {
            return await Task.FromResult(definitions.Select(GenerateAndSaveRole));
        }

        private CannedParameterDetailRoleDefintion GenerateAndSaveRole(CannedParameterDetailRoleDefintion definition)
        {
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedParameterDetailRole>(role =>
                {
                    role.Id = definition.Id;
                    role.DetailId = definition.DetailId;
                    role.Order = definition.Order;
                    role.Json = TranslateToJsonFormat(definition);
                    role.MinChartValue = definition.MinChartValue;
                    role.MaxChartValue = definition.MaxChartValue;
                    role.Role = definition.Role;
                });

            return definition;
        }

        private string TranslateToJsonFormat(CannedParameterDetailRoleDefintion definition)
        {
            // An "SP" role is labelled "PV Scale", and any other role gets its own name plus "
            // Scale". So "OUT" gives "OUT Scale", and a null role gives " Scale".
            string scaleLabel;
            if (definition.Role == "SP")
                scaleLabel = "PV Scale";
            else scaleLabel = definition.Role + " Scale";

            // #VALUE# stays a quoted literal token and #DATAHISTORY# stays a bare token inside the
            // array. quality, decimalPoint and the timestamp are fixed literals, not values taken
            // from the definition, while units and the two scale values come from it.
            return
                $@"{{
                    ""class"": [""ParameterRole""],
                    ""properties"": {{
                        ""role"": ""{definition.Role}"",
                        ""scaleLabel"": ""{scaleLabel}"",
                        ""value"": ""#VALUE#"",
                        ""quality"": ""Normal"",
                        ""timestamp"": ""2016-07-18T21:33:58.1247943Z"",
                        ""units"": ""{definition.Units}"",
                        ""decimalPoint"": 1,
                        ""hiScaleValue"": {definition.HiScaleValue},
                        ""loScaleValue"": {definition.LoScaleValue},
                        ""historyData"": [#DATAHISTORY#]
                    }}
                }}";
        }
    }
}
