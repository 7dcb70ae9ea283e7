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
    public class CannedParameterDetailNotificationGenerator
    {
        /// <summary>
        /// Notifications are saved only as the returned sequence is enumerated, once per
        /// enumeration.
        /// </summary>
        public async Task<IEnumerable<CannedParameterDetailNotificationDefinition>> GenerateAndSaveWatchNotifications(List<CannedParameterDetailNotificationDefinition> definitions)
        {
            return await Task.FromResult(definitions.Select(GenerateAndSaveDetail));
        }

        private CannedParameterDetailNotificationDefinition GenerateAndSaveDetail(CannedParameterDetailNotificationDefinition defintion)
        {
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedParameterDetailNotification>(detail =>
                {
                    detail.Id = defintion.Id;
                    detail.DetailId = defintion.DetailId;
                    detail.Order = defintion.Order;
                    detail.Json = TranslateToJsonFormat(defintion);
                    detail.FriendlyExpression = defintion.FriendlyExpression;
                    detail.NotificationMessage = defintion.NotificationMessage;
                    detail.TransitionTime = defintion.TransitionTime;
                    detail.Title = defintion.Title;
                    // Claim fields always start empty here, whatever the definition holds, so
                    // every notification begins unclaimed.
                    detail.ClaimedBy = null;
                    detail.ClaimedTime = null;
                });

            return defintion;
        }

        private string TranslateToJsonFormat(CannedParameterDetailNotificationDefinition definition)
        {
            // Id and DetailId are emitted as JSON strings, unlike the numeric ids in the other
            // records. Consumers of this JSON must expect "5" rather than 5. Text values are not
            // escaped.
            return
                $@"{{
                    ""id"": ""{definition.Id}"",
                    ""watchListItemId"": ""{definition.DetailId}"",
                    ""friendlyExpression"": ""{definition.FriendlyExpression}"",
                    ""notificationMessage"": ""{definition.NotificationMessage}"",
                    ""title"": ""{definition.Title}"",
                    ""transitionTime"": ""{definition.TransitionTime}"",
                    ""claimedBy"": null,
                    ""claimedTime"": null,
                    ""canUnclaim"": false
                }}";
        }
    }
}
