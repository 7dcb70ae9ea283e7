/*
 * Persists one log message per Realm object.
 */
using Realms;

namespace Velledex.DeltaVMobile.Models
{
    public class LoggingModel :RealmObject
    {
        public string Message { get; set; }
    }
}
