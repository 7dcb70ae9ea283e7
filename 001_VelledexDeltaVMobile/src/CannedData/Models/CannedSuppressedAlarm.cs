/*
 * Stores a suppressed alarm as a Realm record of rendered Json, a time-suppressed modifier, chart
 * bounds and claim details. The separate plain definition lists the source fields.
 * CannedAlarmListGenerator reads these fields to build the suppressed list items and their
 * timestamp tags.
 */
using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedSuppressedAlarm : RealmObject
    {
        public int Id { get; set; }

        public string Json { get; set; }
        public string TimeSuppressedModifier { get; set; }
        public double MinChartValue { get; set; }
        public double MaxChartValue { get; set; }

        public string ClaimedBy { get; set; }
        public string ClaimedTime { get; set; }
    }

    public class CannedSuppressedAlarmDefinition
    {
        public int Id { get; set; }
        /// <summary>
        /// ListId names the alarm list this definition belongs to.
        /// </summary>
        public int ListId { get; set; }

        public string ModuleDescription { get; set; }
        public string Module { get; set; }
        public string PrimaryAlarm { get; set; }
        public string AlarmType { get; set; }
        public string Priority { get; set; }
        public int PriorityInt { get; set; }
        public string State { get; set; }
        public string Icon { get; set; }
        public string Color { get; set; }
        public string Overlay { get; set; }
        public string Description { get; set; }
        public string FunctionalClassification { get; set; }

        public string PrimaryRole { get; set; }
        public string PrimaryUnit { get; set; }
        public string PrimaryHiScaleValue { get; set; }
        public string PrimaryLoScaleValue { get; set; }
        public string PrimaryLimitValue { get; set; }
        public string ConsequenceOfInaction { get; set; }
        public string RecommendedAction { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// These two flags are written into the list item JSON as quoted "True" or "False" strings.
        /// </summary>
        public bool IsShelved { get; set; }
        public bool IsOutOfService { get; set; }
        public string SuppressionReason { get; set; }
        /// <summary>
        /// Used by the alarm list generator as the Modifier of the "#SUP_{Id}_TIMESTAMP#" tag time.
        /// </summary>
        public string TimeSuppressed { get; set; }
        public string ShelvedTimer { get; set; }
        /// <summary>
        /// Nullable here, unlike the non-nullable bounds on the stored record.
        /// </summary>
        public double? MinChartValue { get; set; }
        public double? MaxChartValue { get; set; }

        public string ClaimedBy { get; set; }
    }
}
