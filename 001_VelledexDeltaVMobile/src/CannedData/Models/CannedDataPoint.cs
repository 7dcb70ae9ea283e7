/*
 * Plain record of one sampled value, with its quality and a string timestamp.
 */
namespace Velledex.DeltaVMobile.CannedData.Models {
    public class CannedDataPoint {
        public double Value { get; set; }
        public string Quality { get; set; }
        public string Timestamp { get; set; }
    }
}
