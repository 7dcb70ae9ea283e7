/*
 * Converts density-independent pixel values to physical pixels using the context's display
 * metrics; the int overload rounds to the nearest whole pixel.
 */
using System;
using Android.Content;
using Android.Util;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public static class NumericExtensions
    {
        public static float DipToPixels(this float value, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
        }

        public static int DipToPixels(this int value, Context context)
        {
            var floatVal = TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
            // Example: at density 1.5, 10 dp gives 15, and 3 dp gives 4.5, which Math.Round's
            // default midpoint-to-even rule turns into 4.
            return (int)Math.Round(floatVal);
        }
    }
}
