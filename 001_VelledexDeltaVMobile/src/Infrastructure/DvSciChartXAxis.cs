/*
 * Holds x-axis display settings for a chart: a title that notifies bindings when it changes, and
 * flags for label and axis visibility that default to true.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class DvSciChartXAxis : INotifyPropertyChanged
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
            // Raises PropertyChanged with the name "Title", filled in by CallerMemberName.
            // ShowLabels and ShowXAxis change without notifying.
            set { _Title = value; RaisePropertyChanged(); }
        }
        public bool ShowLabels { get; set; } = true;
        public bool ShowXAxis { get; set; } = true;
    }
}
