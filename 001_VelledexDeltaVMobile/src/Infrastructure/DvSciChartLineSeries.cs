/*
 * Carries the stroke colour, thickness and marker settings for a chart line series. Change
 * notifications go out only when a caller invokes RaisePropertyChanged, whose property name
 * defaults to the calling member through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class DvSciChartLineSeries : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        
        public Color StrokeColor { get; set; }
        public float StrokeThickness { get; set; }
        public DvSciChartMarker Marker { get; set; }
    }
}
