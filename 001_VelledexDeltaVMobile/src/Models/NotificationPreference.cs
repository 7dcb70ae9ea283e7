/*
 * Stores each notification by name with an enabled flag, keyed by Id.
 */
using Realms;

namespace Velledex.DeltaVMobile.Models
{
    /// <summary>
    /// Notifications that evenly adhere to an users notification preferences.
    /// </summary>
    public class NotificationPreference : RealmObject
    {
        /// <summary>
        /// Realm keeps Id unique, so adding a second object with an Id that is already stored
        /// fails.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string NotificationName { get; set; }

        public bool IsEnabled { get; set; }
    }

}
