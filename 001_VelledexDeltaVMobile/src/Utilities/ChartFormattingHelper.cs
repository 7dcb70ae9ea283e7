/*
 * Chooses numeric display strings for trend charts. It reformats raw values to a set number of
 * decimals in the current culture, picks axis and cursor format strings from the span of a value
 * range, and derives y-axis bounds and a five-step major interval from up to three series of
 * points. Range formats fall into scientific notation, a decimal count measured from the five tick
 * labels, two decimals, or none, depending on span size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Velledex.DeltaVMobile.ViewModels;
using MvvmHelpers;

namespace Velledex.DeltaVMobile.Utilities
{
    public static class ChartFormattingHelper
    {
        /// <summary>
        /// Spans or magnitudes at or above this value switch to scientific notation; as a settable
        /// static, changing it shifts every threshold below.
        /// </summary>
        public static int LARGE_VALUE = 100_000;
        private const int NUMBER_OF_STEPS = 5;
        private const int VERSION_WITH_DECIMAL_PARITY_SUPPORT = 3;
        private const int DEFAULT_DECIMAL_POINT = 1;
        public static string Convert(string value, int decimalPoint)
        {
            // Empty or whitespace input yields the current culture's text for NaN rather than an
            // empty string.
            if (string.IsNullOrWhiteSpace(value))
            {
                return double.NaN.ToString();
            }

            decimal apValue;
            var cultureInfoTemp = new CultureInfo("en-US");

            // Input is always read as en-US, so a dot is the decimal separator; text that does not
            // parse is returned unchanged.
            if (!decimal.TryParse(value, NumberStyles.Any, cultureInfoTemp, out apValue))
            {
                return value;
            }

            // The clone lets NumberDecimalDigits drive the F specifier without touching the shared
            // culture: "3.14159" with 2 gives "3.14", or "3,14" under a comma-decimal culture. A
            // negative count makes the setter throw.
            CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalDigits = decimalPoint;
            
            return string.Format(ci, "{0:F}", apValue);
        }

        public static string Convert(string value, string decimalStr, double apiVersion)
        {
            // API versions below 3 get their values back untouched.
            if (apiVersion < VERSION_WITH_DECIMAL_PARITY_SUPPORT)
            {
                return value;
            }

            var decimalPoint = DEFAULT_DECIMAL_POINT;
            // A blank string keeps the default of 1, and a non-integer also ends at 1 because a
            // failed TryParse writes 0. So "2" gives 2 decimals and "x" gives 1.
            if (!string.IsNullOrWhiteSpace(decimalStr) && !int.TryParse(decimalStr, out decimalPoint))
            {
                decimalPoint = DEFAULT_DECIMAL_POINT;
            }              

            return Convert(value, decimalPoint);
        }

        public static string GetNumericFormatForRange(double min, double max)
        {
            var difference = Math.Abs(max - min);

            // Scientific notation is checked first, so large magnitudes win over the span bands.
            // For example, min 0 and max 5 give "#0.00", while min 20 and max 500 give "#0".
            if (ValidForSciNotation(min, max))
            {
                return "0.00E+00;-0.00E+00";
            }

            // Spans under 1 get a decimal count between 1 and 6, derived from the tick labels.
            if (difference < 1)
            {
                return GetFormatForMostSignificantDecimal(min, max);
            }

            if (difference >= 1 && difference < 10)
            {
                return "#0.00;-#0.00";
            }

            if (difference >= 10 && difference < LARGE_VALUE)
            {
                return "#0;-#0";
            }

            // this should never return as we check for sci values before
            return "#0;-#0";
        }

        public static string GetNumericFormatForCursor(double min, double max)
        {
            if (ValidForSciNotation(min, max))
            {
                return "0.00E+00;-0.00E+00";
            }

            double difference = Math.Abs(max - min);

            // Only the 10 to 100000 band differs from the axis format, adding one decimal to the
            // whole-number axis pattern.
            if (difference >= 10 && difference < LARGE_VALUE)
            {
                return "#0.0;-#0.0";
            }

            return GetNumericFormatForRange(min, max);
        }

        public static double ComputeYAxisMajorStep(double max, double min)
        {
            // Arguments come max first; 0 to 50 gives a step of 10.
            return (max - min) / NUMBER_OF_STEPS;
        }

        public static int GetMostSignificantDecimal(double min, double max)
        {
            var yAxisMajorStep = ComputeYAxisMajorStep(max, min);

            //always set 5 bins count
            const string valueFormat = "{0:0.######;-0:0.######}";
            // Labels checked are min, max and the inner ticks min + k*step for k from 1 to 4, each
            // with up to six decimals, so 0.30000000000000004 shows as 0.3.
            var maxDecimalList = new List<string> { string.Format(valueFormat, min), string.Format(valueFormat, max) };

            var y = min;
            for (var index = 1; index < NUMBER_OF_STEPS; ++index)
            {
                y += yAxisMajorStep;

                maxDecimalList.Add(string.Format(valueFormat, y));
            }

            // Character 1 of the formatted 1.1 is the current culture's decimal separator, so the
            // search also works under comma cultures.
            var decimalSign = string.Format(valueFormat, 1.1)[1];
            // Starting at 1 means the result is never below 1. For min 0 and max 0.5, the labels
            // 0, 0.5, 0.1, 0.2, 0.3 and 0.4 give 1.
            var maxDecimalCount = 1;
            foreach (var s in maxDecimalList)
            {
                var decimalSignIndex = s.IndexOf(decimalSign);
                if (decimalSignIndex != -1)
                {
                    var decimalCount = s.Substring(decimalSignIndex).Length - 1;
                    if (decimalCount > maxDecimalCount)
                    {
                        maxDecimalCount = decimalCount;
                    }
                }
            }

            if (maxDecimalCount > 6)
                maxDecimalCount = 6;

            return maxDecimalCount;
        }

        private static string GetFormatForMostSignificantDecimal(double min, double max)
        {
            var maxDecimalCount = GetMostSignificantDecimal(min, max);
            var floatFormat = new StringBuilder();
            floatFormat.Append("#0");
            if (maxDecimalCount > 0)
            {
                floatFormat.Append(".");
                for (var index = 0; index < maxDecimalCount; ++index)
                {
                    floatFormat.Append("0");
                }
            }

            // Both sections share one pattern, for example "#0.00;-#0.00" for a count of 2.
            return string.Format("{0};-{1}", floatFormat, floatFormat);
        }

        public static double? GetMinimumLinePointsValue<T>(double? YScaleMinimum, T LinePoints1, T LinePoints2, T LinePoints3)
            where T: ObservableRangeCollection<TrendViewModel>
        {
            var localYAxisMin = YScaleMinimum;
            // An explicit minimum is returned as is; a null or empty first series gives null even
            // when the other series hold points.
            if (!YScaleMinimum.HasValue && LinePoints1 != null && LinePoints1.Count > 0)
            {
                for (var linePointsIndex = 0; linePointsIndex < 3; ++linePointsIndex)
                {
                    T linePoints;
                    switch (linePointsIndex)
                    {
                        case 0:
                            linePoints = LinePoints1;
                            if(linePoints != null && linePoints.Count > 0)
                            {
                                localYAxisMin = linePoints.Min(x => x.Value);
                                if (localYAxisMin.HasValue && double.IsNaN(localYAxisMin.Value))
                                {
                                    // Enumerable.Min over doubles yields NaN if any point is NaN,
                                    // so NaN points are filtered out and the scan is repeated; an
                                    // all-NaN series counts as 0.
                                    var filteredHistories = linePoints.Where(x => !double.IsNaN(x.Value));
                                    localYAxisMin = filteredHistories.Any() ? filteredHistories.Min(x => x.Value) : 0;
                                }
                            }
                            break;
                        case 1:
                            linePoints = LinePoints2;
                            break;
                        default:
                            linePoints = LinePoints3;
                            break;
                    }

                    if(linePointsIndex > 0 && linePoints != null && linePoints.Count > 0)
                    {
                        var yMinimum = linePoints.Min(x => x.Value);
                        if (double.IsNaN(yMinimum))
                        {
                            var filteredHistories = linePoints.Where(x => !double.IsNaN(x.Value));
                            yMinimum = filteredHistories.Any() ? filteredHistories.Min(x => x.Value) : 0;
                        }

                        // Takes the lower bound over the series: for {3, NaN, 5} and {1, 4}, the
                        // first gives 3 and the result is 1.
                        localYAxisMin = localYAxisMin < yMinimum ? localYAxisMin : yMinimum;
                    }
                }
            }

            return localYAxisMin;
        }

        public static double? GetMaximumLinePointsValue<T>(double? YScaleMaximum, T LinePoints1, T LinePoints2, T LinePoints3)
            where T : ObservableRangeCollection<TrendViewModel>
        {
            var localYAxisMax = YScaleMaximum;
            // Mirrors the minimum search: an explicit maximum wins, and the first series must have
            // points for any scan to happen.
            if (!YScaleMaximum.HasValue && LinePoints1 != null && LinePoints1.Count > 0)
            {
                for (var linePointsIndex = 0; linePointsIndex < 3; ++linePointsIndex)
                {
                    T linePoints;
                    switch (linePointsIndex)
                    {
                        case 0:
                            linePoints = LinePoints1;
                            if (linePoints != null && linePoints.Count > 0)
                            {
                                localYAxisMax = linePoints.Max(x => x.Value);
                                if (localYAxisMax.HasValue && double.IsNaN(localYAxisMax.Value))
                                {
                                    var filteredHistories = linePoints.Where(x => !double.IsNaN(x.Value));
                                    localYAxisMax = filteredHistories.Any() ? filteredHistories.Min(x => x.Value) : 0;
                                }
                            }
                            break;
                        case 1:
                            linePoints = LinePoints2;
                            break;
                        default:
                            linePoints = LinePoints3;
                            break;
                    }

                    if (linePointsIndex > 0 && linePoints != null && linePoints.Count > 0)
                    {
                        var yMax = linePoints.Max(x => x.Value);
                        if (double.IsNaN(yMax))
                        {
                            var filteredHistories = linePoints.Where(x => !double.IsNaN(x.Value));
                            yMax = filteredHistories.Any() ? filteredHistories.Max(x => x.Value) : 0;
                        }

                        // Keeps the largest per-series maximum, with an all-NaN later series
                        // counting as 0.
                        localYAxisMax = localYAxisMax > yMax ? localYAxisMax : yMax;
                    }
                }
            }

            return localYAxisMax;
        }

        public static bool ValidForSciNotation(double min, double max)
        {
            var difference = Math.Abs(max - min);
            // True when the span or either bound reaches the threshold; min 99000 and max 101000
            // qualify through max alone.
            return difference >= LARGE_VALUE
                || Math.Abs(max) >= LARGE_VALUE
                || Math.Abs(min) >= LARGE_VALUE;
        } 
    }
}
