/*
 * Realm-stored notification for a parameter detail, keeping its JSON alongside separate text
 * fields and claim details.
 */
using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// https://realm.io/docs/dotnet/latest/
    /// </summary>
    public class CannedParameterDetailNotification : RealmObject
    {
        /// <summary>
        /// Without [PrimaryKey], Realm does not enforce unique Id values; DetailId and Order are
        /// plain ints with no link checked here.
        /// </summary>
        public int Id { get; set; }
        public int DetailId { get; set; }
        public int Order { get; set; }
        public string Json { get; set; }
        public string TransitionTime { get; set; }
        public string NotificationMessage { get; set; }
        public string FriendlyExpression { get; set; }
        public string Title { get; set; }
        public string ClaimedBy { get; set; }
        public string ClaimedTime { get; set; }
    }
}
