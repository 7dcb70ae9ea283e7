using Realms;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// https://realm.io/docs/dotnet/latest/
    /// Stored form of one alarm list: its JSON with timestamp placeholders and the tag offsets that
    /// fill them.
    /// </summary>
    public class CannedAlarmList : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Json { get; set; }
        /// <summary>
        /// Realm fills this list itself, so it has no setter; callers add to it instead of
        /// replacing it.
        /// Get-only because the database supplies the list; add items while the object is being
        /// written.
        /// </summary>
        public IList<CannedTagTime> TagTimes { get; }
    }
}
