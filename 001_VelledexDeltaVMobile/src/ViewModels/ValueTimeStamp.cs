/*
 * One sample whose value and timestamp may be absent, with its quality kept as text.
 */
using System;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class ValueTimeStamp 
    {
        public double? Value { get; set; }

        public string Quality { get; set; }

        public DateTime? Timestamp { get; set; }
    }
}
