using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using MvvmHelpers;
using Newtonsoft.Json.Linq;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels
{
    public static class ApiDataExtensions
    {
        /// <summary>
        /// Pulls custom notification claim users via a number of individual GetCustomNotificationDetails(id) calls.
        /// </summary>
        /// <param name="data">Data model of custom notifications that are pulled from the GetCustomNotifications(type, page, page size, active only) call to the Delta V API.</param>
        /// <returns>A dictionary with the custom notification ID as the key and the username as the value.</returns>
        public static async Task<Dictionary<int, string>> GetNotifClaimUsers(this ApiData data)
        {
            var notifClaimUsers = new Dictionary<int, string>();
            // Before version 3 the claim lookup is skipped and an empty map comes back, so callers
            // see no claims.
            var config = Locator.Current.GetService<Config>();
            if (config.Version < 3 || data == null)
            {
                return notifClaimUsers;
            }
            // A missing key or a non-array value leaves notificationItems null: there is nothing to
            // look up, and the map comes back empty.
            var notificationItems = data.Properties.ContainsKey("activeCustomNotifications") ? data.Properties["activeCustomNotifications"] as JArray : null;
            if (notificationItems == null)
            {
                return notifClaimUsers;
            }
            foreach (JToken item in notificationItems)
            {
                var notifId = Convert.ToInt32(item.GetStringValueByPropertyName("id"));
                // One request per notification, awaited one after another, so total time grows
                // with the list length.
                var notifDetails = await Locator.Current.GetService<IDataFactory>().GetDataService().GetCustomNotificationDetails(notifId);
                var claimedBy = notifDetails.Properties.GetStringValueByPropertyName("claimedBy");
                // A duplicate id keeps the claimant from its last occurrence rather than throwing.
                if (notifClaimUsers.ContainsKey(notifId))
                {
                    notifClaimUsers[notifId] = claimedBy;
                }
                else
                {
                    notifClaimUsers.Add(notifId, claimedBy);
                }
            }
            return notifClaimUsers;
        }

        /// <summary>
        /// Loads the ParameterNotification observable rangle using the ApiData passed in.
        /// </summary>
        public static void GetParameterNotifications(this ObservableRangeCollection<ParameterNotification> parameterNotifications, ApiData data, Dictionary<int, string> notifClaimUsers)
        {
            // Clears first, so the list ends up empty when the key is missing.
            parameterNotifications.Clear();
            if (data.Properties.ContainsKey("activeCustomNotifications"))
            {
                var config = Locator.Current.GetService<Config>();
                var results = data.Properties["activeCustomNotifications"] as JArray;
                var viewModelCounter = 1; // used for the ListTitle property
                foreach (JToken token in results)
                {
                    // Before version 3 every id is 0, so no claim lookup can match and no overlay
                    // or flag is set.
                    var id = config.Version < 3 ? 0 : Convert.ToInt32(token.GetStringValueByPropertyName("id"));
                    var claimedByUser = notifClaimUsers != null && notifClaimUsers.Count > 0 && notifClaimUsers.ContainsKey(id) ? notifClaimUsers[id] : string.Empty;
                    parameterNotifications.Add(new ParameterNotification
                    {
                        Id = id,
                        DetailId = Convert.ToInt32(token.GetStringValueByPropertyName("watchListItemId")),
                        Title = token.GetStringValueByPropertyName("title"),
                        NotificationTime = token.GetUtcTimeStampByPropertyName("transitionTime"),
                        FriendlyExpression = token.GetStringValueByPropertyName("friendlyExpression"),
                        NotificationMessage = token.GetStringValueByPropertyName("notificationMessage"),
                        OverlayPath = config.Version < 3 || string.IsNullOrEmpty(claimedByUser) ? string.Empty : "claim_overlay.png",
                        NotificationFlag = config.Version < 3 || string.IsNullOrEmpty(claimedByUser) ? string.Empty : "cn_flag.png",
                        ListTitle = "NotificationItem" + viewModelCounter // set list title for context menu options on notification
                    });
                    // Numbering starts at 1 and follows list order, giving "NotificationItem1",
                    // "NotificationItem2" and so on.
                    viewModelCounter++;
                }
            }
        }
    }
}
