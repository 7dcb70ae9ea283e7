/*
 * Stores each canned parameter-detail definition as a CannedParameterDetail record holding its id,
 * its owning ListId, its min and max line values and a ParameterDetail JSON template.
 * GenerateAndSaveWatchDetails maps the list lazily through GenerateAndSaveDetail. Records are
 * therefore created only as the returned sequence is enumerated, once per enumeration, and each
 * definition comes back unchanged.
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
    public class CannedParameterDetailGenerator
    {
        public async Task<IEnumerable<CannedParameterDetailDefintion>> GenerateAndSaveWatchDetails(List<CannedParameterDetailDefintion> definitions)
        {
            return await Task.FromResult(definitions.Select(GenerateAndSaveDetail));
        }

        private CannedParameterDetailDefintion GenerateAndSaveDetail(CannedParameterDetailDefintion definition)
        {
            // The store is resolved from Splat's Locator for every definition, and the new record
            // is filled inside the Create callback.
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedParameterDetail>(detail =>
                {
                    detail.Id = definition.Id;
                    detail.ListId = definition.ListId;
                    detail.Json = TranslateToJsonFormat(definition);
                    detail.MinLineValue = definition.MinLineValue;
                    detail.MaxLineValue = definition.MaxLineValue;
                });

            return definition;
        }

        /// <summary>
        /// The template leaves #CUSTOMNOTIFICATIONS#, #ALARMS# and #DATAROLES# as literal tokens.
        /// #ALARMS# follows the last property with no comma, so any text put in its place must
        /// begin with its own comma. Conditions is wrapped as a one-string array, the scale values
        /// go in unquoted, and primaryDecimalPoint is fixed at 1.
        /// </summary>
        private string TranslateToJsonFormat(CannedParameterDetailDefintion definition)
        {
            return
                $@"{{
                    ""class"": [""ParameterDetail""],
                    ""properties"": {{
                        ""id"": {definition.Id},
                        ""name"": ""{definition.Name}"",
                        ""moduleDescription"": ""{definition.Description}"",
                        ""tagName"": ""{definition.TagName}"",
                        ""infoSource"": ""{definition.InfoSource}"",
                        ""hierarchy"": ""{definition.Hierarchy}"",
                        ""mode"": ""{definition.Mode}"",
                        ""targetMode"": ""{definition.TargetMode}"",
                        ""primaryRole"": ""{definition.PrimaryRole}"",
                        ""primaryUnits"": ""{definition.PrimaryUnits}"",
                        ""primaryHiScaleValue"": {definition.PrimaryHiScaleValue},
                        ""primaryLoScaleValue"": {definition.PrimaryLoScaleValue},
                        ""primaryDecimalPoint"": 1,
                        ""conditions"": [""{definition.Conditions}""],
                        ""activeCustomNotifications"": [#CUSTOMNOTIFICATIONS#]
                        #ALARMS#
                    }},
                    ""entities"": [#DATAROLES#]
                }}";
        }
    }
}
