using Realms;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// https://realm.io/docs/dotnet/latest/
    /// </summary>
    public class CannedAlarmList : RealmObject
    {
        public int Id { get; set; }
        public string Json { get; set; }
        /// <summary>
        /// Realm fills this list itself, so it has no setter; callers add to it instead of
        /// replacing it.
        /// </summary>
        public IList<CannedTagTime> TagTimes { get; }
    }
}
