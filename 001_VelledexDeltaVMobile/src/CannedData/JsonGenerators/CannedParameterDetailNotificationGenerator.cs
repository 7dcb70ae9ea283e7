/*
 * Stores each canned notification definition as a CannedParameterDetailNotification record, tied
 * to its detail by DetailId and ranked by Order. GenerateAndSaveWatchNotifications maps the list
 * lazily through GenerateAndSaveNotification. The store's Create therefore runs only as the result
 * is enumerated, and again on each later enumeration, and each definition is returned unchanged.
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
    public class CannedParameterDetailNotificationGenerator
    {
        public async Task<IEnumerable<CannedParameterDetailNotificationDefinition>> GenerateAndSaveWatchNotifications(List<CannedParameterDetailNotificationDefinition> definitions)
        {
            return await Task.FromResult(definitions.Select(GenerateAndSaveNotification));
        }

        private CannedParameterDetailNotificationDefinition GenerateAndSaveNotification(CannedParameterDetailNotificationDefinition definition)
        {
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedParameterDetailNotification>(notification =>
                {
                    notification.Id = definition.Id;
                    notification.DetailId = definition.DetailId;
                    notification.Order = definition.Order;
                    notification.Json = TranslateToJsonFormat(definition);
                    notification.FriendlyExpression = definition.FriendlyExpression;
                    notification.NotificationMessage = definition.NotificationMessage;
                    notification.TransitionTime = definition.TransitionTime;
                    notification.Title = definition.Title;
                    // Both claim fields start null for every notification, which matches the null
                    // claimedBy and claimedTime in the JSON.
                    notification.ClaimedBy = null;
                    notification.ClaimedTime = null;
                });

            return definition;
        }

        /// <summary>
        /// Produces a flat object with no class or properties wrapper. id and DetailId, the latter
        /// as watchListItemId, are written as quoted strings, Order is kept only on the record, and
        /// canUnclaim is fixed at false.
        /// </summary>
        private string TranslateToJsonFormat(CannedParameterDetailNotificationDefinition definition)
        {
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
