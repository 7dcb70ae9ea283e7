/*
 * Formats SciChart axis values as local-time text. Cursor labels show the full date with 24-hour
 * time. Axis labels show HH:mm, or "Now" when the value is within one minute either side of the
 * current time. A value that can't be converted to a date is treated as the current moment.
 */
using System;
using Java.Lang;
using SciChart.Charting.Numerics.LabelProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class DvSciChartCustomLabelFormatter : Java.Lang.Object, ILabelFormatter
    {
        public ICharSequence FormatCursorLabelFormatted(Java.Lang.IComparable dataValue)
        {
            var date = ConvertToDate(dataValue);
            return new Java.Lang.String(date.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss"));
        }

        public ICharSequence FormatLabelFormatted(Java.Lang.IComparable dataValue)
        {
            var date = ConvertToDate(dataValue);
            var displayDate = date.ToLocalTime();
            // Example: at 10:00:30, a value of 09:59:40 shows "Now", while 09:59:20 falls before
            // the 09:59:30 bound and shows "09:59".
            if (displayDate >= DateTime.Now.AddMinutes(-1) && displayDate <= DateTime.Now.AddMinutes(1))
            {
                return new Java.Lang.String("Now");
            }
            return new Java.Lang.String(date.ToLocalTime().ToString("HH:mm"));
        }

        private DateTime ConvertToDate(Java.Lang.IComparable dataValue)
        {
            try
            {
                // On any conversion failure this falls back to DateTime.Now, which axis labels
                // then show as "Now".
                return dataValue.ToDate().FromDate();
            }
            catch
            {
                return DateTime.Now;
            }
        }

        public void Update(Java.Lang.Object axis)
        {
            var castAxis = (CategoryDateAxis)axis;
        }
    }
}
