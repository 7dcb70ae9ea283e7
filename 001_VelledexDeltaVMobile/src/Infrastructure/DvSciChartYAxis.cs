/*
 * Holds y-axis display settings for a chart: a title that notifies bindings when it changes, a
 * label flag that defaults to true, and the axis line colour and thickness.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class DvSciChartYAxis : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        
        private string _Title = string.Empty;
        public string Title
        {
            get { return _Title; }
            // Raises PropertyChanged with the name "Title", filled in by CallerMemberName. The
            // other properties change without notifying.
            set { _Title = value; RaisePropertyChanged(); }
        }
        public bool ShowLabels { get; set; } = true;
        public Color LineColor { get; set; }
        public float LineThickness { get; set; }
    }
}
