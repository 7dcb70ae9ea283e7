namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Gives the icon suffix for an alarm state: "active" for active states, "inactive" for
    /// inactive ones, and a blank for states with no icon. Callers build Icon + "_" + suffix.
    /// </summary>
    [DefaultRegistration]
    public class StateAlarmIconResolver
    {
        public string GetIcon(string alarmState)
        {
            var state = alarmState?.ToUpper() ?? string.Empty;

            if (state.StartsWith("ACT"))
            {
                return "active";
            }

            if (state.StartsWith("INACT"))
            {
                return "inactive";
            }

            return string.Empty;
        }
    }
}
