namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Text of a notification: its title, then its detail on the next line; a blank part is left
    /// out.
    /// </summary>
    public static class NotificationFormatter
    {
        public static string Format(string title, string detail)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return detail ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(detail))
            {
                return title;
            }

            return title + "\n" + detail;
        }
    }
}
