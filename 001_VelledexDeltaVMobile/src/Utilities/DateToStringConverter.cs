using System;
using System.Globalization;
using Velledex.DeltaVMobile.Infrastructure;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Shows a date as, for example, "5-MAR-19 2:07 PM"; no date shows as blank.
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = value as DateTime?;
            return date?.ToString("d-MMM-yy h:mm tt", Locator.Current.GetService<Config>().DateTimeFormatCulture).ToUpper() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
