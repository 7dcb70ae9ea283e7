/*
 * Bundles one alarm list definition with its annunciated and suppressed alarm definitions; not a
 * Realm object, and both lists start null.
 */
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedAlarmListDefinitionWithAlarms
    {
        public CannedAlarmListDefinition Definition { get; set; }
        public IList<CannedAnnunciatedAlarmDefinition> AnnunciatedAlarms { get; set; }
        public IList<CannedSuppressedAlarmDefinition> SuppressedAlarms { get; set; }
    }
}
