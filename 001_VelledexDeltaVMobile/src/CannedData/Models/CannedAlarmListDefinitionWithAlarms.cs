using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedAlarmListDefinitionWithAlarms
    {
        /// <summary>
        /// Groups one list definition with the alarm definitions for that list.
        /// </summary>
        public CannedAlarmListDefinition Definition { get; set; }
        public IList<CannedAnnunciatedAlarmDefinition> AnnunciatedAlarms { get; set; }
        public IList<CannedSuppressedAlarmDefinition> SuppressedAlarms { get; set; }
    }
}
