/*
 * Data for one status entry: its sort rank, its count, its display label and its source key.
 */
namespace Velledex.DeltaVMobile.Custom
{
    public class StatusCount
    {
        public int Importance { get; set; }
        public int Value { get; set; }
        public string Label { get; set; }
        public string JsonKey { get; set; }
    }
}
