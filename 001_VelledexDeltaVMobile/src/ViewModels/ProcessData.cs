/*
 * Holds one labelled process value with its unit and a flag for whether an image is shown. Value
 * and unit are kept as strings, and each setter notifies only on an actual change.
 */
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class ProcessData : ReactiveObject
    {
        private string _label;
        public string Label
        {
            get => _label;
            set => this.RaiseAndSetIfChanged(ref _label, value);
        }

        private string _value;
        public string Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        private string _unit;
        public string Unit
        {
            get => _unit;
            set => this.RaiseAndSetIfChanged(ref _unit, value);
        }

        private bool _showImage;
        public bool ShowImage
        {
            get => _showImage;
            set => this.RaiseAndSetIfChanged(ref _showImage, value);
        }
    }
}
