/*
 * Option for CustomSwitch: a label whose changes can be observed, plus an optional predicate over
 * T.
 */
using System;
using ReactiveUI;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomSwitchOption<T> : ReactiveObject
    {
        private string _label;

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                // Raises a notification only when the value differs, which drives the button text
                // update in CustomSwitch.
                this.RaiseAndSetIfChanged(ref _label, value);
            }
        }
        public Func<T, bool> Filter { get; set; }
    }
}
