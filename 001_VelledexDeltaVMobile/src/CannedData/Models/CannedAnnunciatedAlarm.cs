using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// https://realm.io/docs/dotnet/latest/
    /// </summary>
    public class CannedAnnunciatedAlarm : RealmObject
    {
        public int Id { get; set; }
        public string Json { get; set; }
        public string TimeInModifier { get; set; }

        /// <summary>
        /// Based on the data, if we want the development team to have a much better
        /// time computing display, style, and state, these need to be numbers.
        /// </summary>
        public double MinChartValue { get; set; }
        /// <summary>
        /// Kept as plain doubles, so an absent chart bound from the definition must become a number
        /// before storing.
        /// </summary>
        public double MaxChartValue { get; set; }

        /// <summary>
        /// Use this to "triangulate" between the primary value, min chart value and max chart value, to
        /// determine what to display for the primary value range indicator.
        /// </summary>
        public string Limit { get; set; }
        /// <summary>
        /// Held as text, unlike the chart bounds, so it is not usable in numeric comparisons
        /// without parsing.
        /// </summary>
        public string MaxScaleValue { get; set; }
        public string ClaimedBy { get; set; }
        public string ClaimedTime { get; set; }
    }
}
