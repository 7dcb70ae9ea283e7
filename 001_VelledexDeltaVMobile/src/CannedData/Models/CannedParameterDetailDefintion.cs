/*
 * Plain, non-Realm description of one parameter detail, with its values held as strings except the
 * ordering, list and line-bound fields.
 */
namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedParameterDetailDefintion
    {
        public int Id { get; set; }
        /// <summary>
        /// Order and ListId are plain ints; nothing here checks their range or uniqueness.
        /// </summary>
        public int Order { get; set; }
        public int ListId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TagName { get; set; }
        public string InfoSource { get; set; }
        public string Hierarchy { get; set; }
        public string Mode { get; set; }
        public string TargetMode { get; set; }
        public string PrimaryRole { get; set; }
        public string ProcessValue { get; set; }
        public string PrimaryUnits { get; set; }
        public string PrimaryHiScaleValue { get; set; }
        public string PrimaryLoScaleValue { get; set; }
        public string Status { get; set; }
        public string Conditions { get; set; }
        /// <summary>
        /// Only these two bounds, with Id and ListId, have matching columns on the stored
        /// CannedParameterDetail.
        /// </summary>
        public double MinLineValue { get; set; }
        public double MaxLineValue { get; set; }
    }
}
