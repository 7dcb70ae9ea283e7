// Stand-in for SciChart's Android chart library (SciChart.Android bindings): ranges, data series and the value
// helpers, for a plain process with no device. Data series keep every point appended, in order, so a test can
// read back what the app's renderer gave the chart. Dates are Java dates (milliseconds since 1970-01-01 UTC);
// a DateTime given as local (or unspecified) time is taken as this machine's local time.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Data.Model;
using Date = Java.Util.Date;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        Java.Lang.Object Min { get; }

        Java.Lang.Object Max { get; }

        double MinAsDouble { get; }

        double MaxAsDouble { get; }
    }

    public class DateRange : Java.Lang.Object, IRange
    {
        private readonly Date _min;
        private readonly Date _max;

        public DateRange(DateTime min, DateTime max)
        {
            _min = Core.Utility.DateConversion.ToDate(min);
            _max = Core.Utility.DateConversion.ToDate(max);
        }

        public Java.Lang.Object Min => _min;

        public Java.Lang.Object Max => _max;

        public double MinAsDouble => _min.Time;

        public double MaxAsDouble => _max.Time;
    }

    public class DoubleRange : Java.Lang.Object, IRange
    {
        private readonly double _min;
        private readonly double _max;

        public DoubleRange(double min, double max)
        {
            _min = min;
            _max = max;
        }

        public Java.Lang.Object Min => new Java.Lang.Double(_min);

        public Java.Lang.Object Max => new Java.Lang.Double(_max);

        public double MinAsDouble => _min;

        public double MaxAsDouble => _max;
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        int Count { get; }

        IRange XRange { get; }
    }

    /// <summary>
    /// The values of one dimension of a series: typed for .NET readers, and as Java objects (dates, doubles) for
    /// code that reads them as a Java list.
    /// </summary>
    public class DataValues<T> : Java.Lang.Object, Java.Util.IList, IReadOnlyList<T>
    {
        private readonly List<T> _values = new List<T>();

        public int Count => _values.Count;

        public T this[int index] => _values[index];

        public Java.Lang.Object[] ToArray()
        {
            var array = new Java.Lang.Object[_values.Count];
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = ToJava(_values[i]);
            }
            return array;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Add(T value)
        {
            _values.Add(value);
        }

        internal void Clear()
        {
            _values.Clear();
        }

        private static Java.Lang.Object ToJava(T value)
        {
            switch (value)
            {
                case DateTime date:
                    return Core.Utility.DateConversion.ToDate(date);
                case double number:
                    return new Java.Lang.Double(number);
                // Only DateTime and double values convert here, and any other T throws, while
                // SciChart's data series also hold int, long, float, short and byte values.
                default:
                    throw new NotSupportedException($"Values of type {typeof(T)} are not supported.");
            }
        }
    }

    public class XyDataSeries<TX, TY> : Java.Lang.Object, IDataSeries
    {
        public bool AcceptsUnsortedData { get; set; }

        public DataValues<TX> XValues { get; } = new DataValues<TX>();

        public DataValues<TY> YValues { get; } = new DataValues<TY>();

        public int Count => XValues.Count;

        /// <summary>The smallest and largest X value, or null while the series is empty.</summary>
        public IRange XRange
        {
            get
            {
                if (Count == 0)
                {
                    return null;
                }

                var comparer = Comparer<TX>.Default;
                var min = XValues[0];
                var max = XValues[0];
                foreach (var x in XValues)
                {
                    if (comparer.Compare(x, min) < 0)
                    {
                        min = x;
                    }
                    if (comparer.Compare(x, max) > 0)
                    {
                        max = x;
                    }
                }

                switch (min)
                {
                    case DateTime minDate:
                        return new DateRange(minDate, (DateTime)(object)max);
                    case double minNumber:
                        return new DoubleRange(minNumber, (double)(object)max);
                    // X ranges exist here only for DateTime and double X values, and other X types
                    // throw, while SciChart's series also give ranges for their other numeric X
                    // types.
                    default:
                        throw new NotSupportedException($"X values of type {typeof(TX)} are not supported.");
                }
            }
        }

        public void Append(TX x, TY y)
        {
            XValues.Add(x);
            YValues.Add(y);
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }
    }
}

namespace SciChart.Core.Model
{
    public class DoubleValues : System.Collections.ObjectModel.Collection<double>
    {
    }
}

namespace SciChart.Core.Framework
{
    public interface IUpdateSuspender : IDisposable
    {
    }
}

namespace SciChart.Core.Utility
{
    internal static class DateConversion
    {
        public static Date ToDate(DateTime value)
        {
            return new Date(new DateTimeOffset(value.ToUniversalTime()).ToUnixTimeMilliseconds());
        }
    }

    public static class ComparableUtil
    {
        public static double ToDouble(Java.Lang.IComparable value)
        {
            switch (value)
            {
                case Date date:
                    return date.Time;
                case Java.Lang.Double number:
                    return number.DoubleValue();
                // Java integers, longs, floats and other numbers throw here, while SciChart's
                // ComparableUtil converts those to double as well.
                default:
                    throw new ArgumentException($"Cannot convert {value?.GetType().Name ?? "null"} to double.");
            }
        }
    }

    public static class ComparableExtensions
    {
        public static Date ToDate(this Java.Lang.IComparable value)
        {
            switch (value)
            {
                case Date date:
                    return date;
                case Java.Lang.Double number:
                    return new Date((long)number.DoubleValue());
                default:
                    throw new ArgumentException($"Cannot convert {value?.GetType().Name ?? "null"} to a date.");
            }
        }
    }

    public static class DateExtensions
    {
        /// <summary>The date as a UTC DateTime.</summary>
        public static DateTime FromDate(this Date date)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(date.Time).UtcDateTime;
        }
    }

    public static class NumberExtensions
    {
        public static double RoundUp(this double value, double nearest)
        {
            return Math.Ceiling(value / nearest) * nearest;
        }

        public static double RoundDown(this double value, double nearest)
        {
            return Math.Floor(value / nearest) * nearest;
        }
    }
}

namespace SciChart.Core.Utility.Touch
{
    public class ModifierTouchEventArgs : EventArgs
    {
        public ModifierTouchEventArgs(Android.Views.MotionEvent e)
        {
            E = e;
        }

        public Android.Views.MotionEvent E { get; }
    }
}

namespace SciChart.Core.Utility.Color
{
    /// <summary>The app's Android head names this type in an alias and uses nothing from it.</summary>
    public static class ColorUtil
    {
    }
}

// The app's Android head imports these namespaces without using anything from them; the holders only make the
// namespaces exist.
namespace SciChart.Core.Model.Data
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Core.Utility.Mouse
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Charting.Model.ChartData
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Charting.Common
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Drawing.VisualXcceleratorEx
{
    internal static class NamespaceHolder
    {
    }
}
