/*
 * Carries current, minimum supported and grace period values, all as unparsed strings.
 */
namespace Velledex.DeltaVMobile.Models
{
    public class AppInfo
    {
        public string CurrentVersion { get; set; }
        public string MinimumSupportedVersion { get; set; }
        public string GracePeriodValidity { get; set; }
    }
}
