/*
 * Carries one trend series: role, scale label, optional scale bounds, units, and history points
 * kept as an unparsed JSON array.
 */
using Newtonsoft.Json.Linq;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class RawTrendData
    {
        public string Role { get; set; }

        public string ScaleLabel { get; set; }

        public double? ScaleMaximum { get; set; }

        public double? ScaleMinimum { get; set; }

        public string Units { get; set; }

        public JArray HistoryDataRaw { get; set; }
    }
}
