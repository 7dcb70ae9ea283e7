using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedAlarmListDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }

    }

    /// <summary>
    /// Input for the generator; both alarm lists must be non-null, as the generator enumerates them
    /// directly.
    /// </summary>
    public class CannedAlarmListDefinitionWithAlarms
    {
        public CannedAlarmListDefinition Definition { get; set; }

        public IList<CannedAnnunciatedAlarmDefinition> AnnunciatedAlarms { get; set; }
        public IList<CannedSuppressedAlarmDefinition> SuppressedAlarms { get; set; }
    }
}
