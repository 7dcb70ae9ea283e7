/*
 * Plain, non-Realm record pairing an alarm list's numeric Id with its Name.
 */
namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedAlarmListDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
