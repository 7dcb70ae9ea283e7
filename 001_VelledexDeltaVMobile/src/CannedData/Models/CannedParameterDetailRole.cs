/*
 * Holds a parameter detail role in two forms. One is a Realm record with the rendered Json, an
 * order and chart bounds. The other is a plain definition that carries units, scale values and a
 * start value.
 */
using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedParameterDetailRole : RealmObject
    {
        public int Id { get; set; }

        /// <summary>
        /// DetailId ties the role to its parameter detail; Order positions it among that detail's
        /// roles.
        /// </summary>
        public int DetailId { get; set; }
        public int Order { get; set; }
        public string Json { get; set; }
        public double MinChartValue { get; set; }
        public double MaxChartValue { get; set; }
        public string Role { get; set; }
    }

    public class CannedParameterDetailRoleDefintion
    {
        public int Id { get; set; }
        public int DetailId { get; set; }
        public int Order { get; set; }
        public string Role { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// The scale limits are strings here, while the chart bounds are doubles.
        /// </summary>
        public string HiScaleValue { get; set; }
        public string LoScaleValue { get; set; }
        public double StartValue { get; set; }
        public double MinChartValue { get; set; }
        public double MaxChartValue { get; set; }
    }
}
