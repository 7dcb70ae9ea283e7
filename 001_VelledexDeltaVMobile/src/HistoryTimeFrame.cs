/*
 * Fixed set of history time frames built on Headspring's Enumeration. Each one pairs an hour count
 * as its value with a short display label and a spelled-out ValueString.
 */
using Headspring;

namespace Velledex.DeltaVMobile
{
    public class HistoryTimeFrame : Enumeration<HistoryTimeFrame, int>
    {
        public static readonly HistoryTimeFrame OneHour = new HistoryTimeFrame(1, "1 hr", "One");
        public static readonly HistoryTimeFrame TwoHours = new HistoryTimeFrame(2, "2 hr", "Two");
        public static readonly HistoryTimeFrame SixHours = new HistoryTimeFrame(6, "6 hr", "Six");
        public static readonly HistoryTimeFrame TwelveHours = new HistoryTimeFrame(12, "12 hr", "Twelve");
        public static readonly HistoryTimeFrame TwentyFourHours = new HistoryTimeFrame(24, "24 hr", "TwentyFour");

        /// <summary>
        /// Word form of the hour count, for example TwentyFour for the value 24.
        /// </summary>
        public string ValueString { get; set; }

        public HistoryTimeFrame(int value, string displayName,string valueString) : base(value, displayName)
        {
            ValueString = valueString;
        }
    }
}
