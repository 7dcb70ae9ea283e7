/*
 * Plain, non-Realm description of one annunciated alarm, with its display fields held mostly as
 * strings; only Id, ListId, PriorityInt and the two chart bounds are numeric.
 */
namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedAnnunciatedAlarmDefinition
    {
        public int Id { get; set; }
        /// <summary>
        /// ListId is a plain int; nothing here checks that it matches any list definition's Id.
        /// </summary>
        public int ListId { get; set; }
        public string ModuleDescription { get; set; }
        public string Module { get; set; }
        public string PrimaryAlarm { get; set; }
        public string AlarmType { get; set; }
        public string Priority { get; set; }
        /// <summary>
        /// Numeric form of Priority; the two are set separately and nothing here keeps them in
        /// step.
        /// </summary>
        public int PriorityInt { get; set; }
        public string State { get; set; }
        public string Icon { get; set; }
        public string Color { get; set; }
        public string Overlay { get; set; }
        public string Description { get; set; }
        public string FunctionalClassification { get; set; }
        public string TimeToRespond { get; set; }
        public string TimeToRespondText { get; set; }
        public string PrimaryRole { get; set; }
        public string PrimaryUnit { get; set; }
        /// <summary>
        /// Scale and limit values are strings here, unlike the double chart bounds below.
        /// </summary>
        public string PrimaryHiScaleValue { get; set; }
        public string PrimaryLoScaleValue { get; set; }
        public string PrimaryLimitValue { get; set; }
        public string ConsequenceOfInaction { get; set; }
        public string RecommendedAction { get; set; }
        public string Status { get; set; }
        public string TimeIn { get; set; }
        /// <summary>
        /// Nullable here, whereas the stored CannedAnnunciatedAlarm uses plain double, so a null
        /// has no direct place there.
        /// </summary>
        public double? MinChartValue { get; set; }
        public double? MaxChartValue { get; set; }
        public string ClaimedBy { get; set; }
    }
}
