/*
 * One chart point: a numeric value at a timestamp.
 */
using ReactiveUI;
using System;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class TrendViewModel
    {
        public double Value { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
