/*
 * Plain, non-Realm notification description; unlike the stored CannedParameterDetailNotification
 * it has no Json, ClaimedBy or ClaimedTime.
 */
namespace Velledex.DeltaVMobile.CannedData.Models {
    public class CannedParameterDetailNotificationDefinition {
        public int Id { get; set; }
        public int DetailId { get; set; }
        public int Order { get; set; }
        public string TransitionTime { get; set; }
        public string NotificationMessage { get; set; }
        public string FriendlyExpression { get; set; }
        public string Title { get; set; }
    }
}
