// Stand-in for SciChart's Android chart library (SciChart.Android bindings): tick and label providers, for a
// plain process with no device. A tick provider computes its ticks (through the app's UpdateTicks) whenever its
// axis' visible range or the provider itself is set, and keeps them for a test to read. A numeric label provider
// formats a value with its axis' .NET format string (TextFormatting, or CursorTextFormatting for the cursor).
using System.Globalization;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Model;
using SciChart.Core.Utility;

namespace SciChart.Charting.Numerics.TickProviders
{
    public abstract class TickProvider : Java.Lang.Object
    {
        public IAxis Axis { get; internal set; }

        /// <summary>The major ticks computed last.</summary>
        public DoubleValues MajorTicks { get; } = new DoubleValues();

        /// <summary>The minor ticks computed last.</summary>
        public DoubleValues MinorTicks { get; } = new DoubleValues();

        public void Update()
        {
            UpdateTicks(MinorTicks, MajorTicks);
        }

        protected abstract void UpdateTicks(DoubleValues minorTicks, DoubleValues majorTicks);
    }
}

namespace SciChart.Charting.Numerics.LabelProviders
{
    public interface ILabelFormatter
    {
        Java.Lang.ICharSequence FormatLabelFormatted(Java.Lang.IComparable dataValue);

        Java.Lang.ICharSequence FormatCursorLabelFormatted(Java.Lang.IComparable dataValue);

        void Update(Java.Lang.Object axis);
    }

    public abstract class LabelProviderBase : Java.Lang.Object
    {
        public AxisBase Axis { get; internal set; }

        public abstract Java.Lang.ICharSequence FormatLabelFormatted(Java.Lang.IComparable dataValue);

        public abstract Java.Lang.ICharSequence FormatCursorLabelFormatted(Java.Lang.IComparable dataValue);
    }

    public class NumericLabelProvider : LabelProviderBase
    {
        public override Java.Lang.ICharSequence FormatLabelFormatted(Java.Lang.IComparable dataValue)
        {
            return Format(dataValue, Axis?.TextFormatting);
        }

        public override Java.Lang.ICharSequence FormatCursorLabelFormatted(Java.Lang.IComparable dataValue)
        {
            return Format(dataValue, Axis?.CursorTextFormatting);
        }

        private static Java.Lang.ICharSequence Format(Java.Lang.IComparable dataValue, string format)
        {
            var value = ComparableUtil.ToDouble(dataValue);
            var text = string.IsNullOrEmpty(format)
                ? value.ToString(CultureInfo.InvariantCulture)
                : value.ToString(format, CultureInfo.InvariantCulture);
            return new Java.Lang.String(text);
        }
    }
}
