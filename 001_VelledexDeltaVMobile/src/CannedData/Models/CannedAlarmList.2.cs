using Realms;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// Stored form of one alarm list: its JSON with timestamp placeholders and the tag offsets that
    /// fill them.
    /// </summary>
    public class CannedAlarmList : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Json { get; set; }

        /// <summary>
        /// Get-only because the database supplies the list; add items while the object is being
        /// written.
        /// </summary>
        public IList<CannedTagTime> TagTimes { get; }
    }
}
