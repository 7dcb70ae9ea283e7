/*
 * Adds a bool bindable property, IsMultiLineTruncated, to Label, defaulting to false; the class
 * itself only stores the flag and does nothing with it.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class MultiLineTruncLabel : Label
    {
        /// <summary>
        /// OneWay by default, so bindings carry values from the source into the label and not back.
        /// </summary>
        public static readonly BindableProperty IsMultiLineTruncatedProperty =
            BindableProperty.Create(
                nameof(IsMultiLineTruncated),
                typeof(bool),
                typeof(MultiLineTruncLabel),
                false,
                defaultBindingMode: BindingMode.OneWay);

        public bool IsMultiLineTruncated
        {
            get => (bool)GetValue(IsMultiLineTruncatedProperty);
            set => SetValue(IsMultiLineTruncatedProperty, value);
        }
    }
}
