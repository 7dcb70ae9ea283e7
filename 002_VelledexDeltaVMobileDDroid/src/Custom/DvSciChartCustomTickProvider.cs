/*
 * Places major ticks on a SciChart axis by splitting the visible range evenly, based on a
 * configured hour count. Both ends of the range are rounded inward to whole units and always get a
 * tick. More than 11 hours adds three ticks inside the range, more than 5 adds two, and anything
 * else adds none. Minor ticks are left untouched.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Core.Model;
using SciChart.Core.Utility;
using SciChart.Data.Model;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class DvSciChartCustomTickProvider : TickProvider
    {
        /// <summary>
        /// The default of 1 hour gives only the two end ticks.
        /// </summary>
        private double _NumberOfHours = 1;

        public DvSciChartCustomTickProvider()
        {

        }

        public DvSciChartCustomTickProvider(double hours)
        {
            _NumberOfHours = hours;
        }

        protected override void UpdateTicks(DoubleValues minorTicks, DoubleValues majorTicks)
        {
            var visibleRange = Axis?.VisibleRange;
            // Without an axis or a visible range, the existing tick lists stay as they are.
            if (visibleRange == null)
            {
                return;
            }

            var rawMin = visibleRange.MinAsDouble;
            var rawMax = visibleRange.MaxAsDouble;

            // Rounding inward keeps the end ticks inside the visible range; for example, 10.3 to
            // 17.8 gives 11 and 17.
            var niceMin = rawMin.RoundUp(1d);
            var niceMax = rawMax.RoundDown(1d);

            // Calculate required values
            majorTicks.Clear();
            majorTicks.Add(niceMin);

            var diff = niceMax - niceMin;

            // Example: from 0 to 24, 12 hours gives ticks 0, 6, 12, 18, 24, and 8 hours gives 0,
            // 7.992, 15.984, 24.
            if (_NumberOfHours > 11)
            {
                var tick6 = niceMin + diff * 0.25;
                var tick12 = niceMin + diff * 0.5;
                var tick18 = niceMin + diff * 0.75;

                majorTicks.Add(tick6);
                majorTicks.Add(tick12);
                majorTicks.Add(tick18);
            }
            else if (_NumberOfHours > 5)
            {
                var tick8 = niceMin + diff * 0.333;
                var tick16 = niceMin + diff * 0.666;

                majorTicks.Add(tick8);
                majorTicks.Add(tick16);
            }

            majorTicks.Add(niceMax);
        }
    }
}
