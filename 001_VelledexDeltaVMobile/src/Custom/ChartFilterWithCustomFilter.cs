/*
 * Wraps a XAML-defined chart time switch in a content view, letting callers assign its view model
 * and reach the switch control itself.
 */
#pragma warning disable RECS0145
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;

namespace Velledex.DeltaVMobile.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartFilterWithCustomFilter : ContentView
    {
        public ChartFilterWithCustomFilter()
        {
            // Builds the XAML tree and sets ChartTimeSwitch, so it must run before either member
            // below is used.
            InitializeComponent();
        }

        public void SetCustomSwitchViewModel(CustomSwitchViewModel<ChartFilterWithCustomFilterVm> vm)
        {
            ChartTimeSwitch.ViewModel = vm;
        }

        /// <summary>
        /// Hands back the same switch instance that SetCustomSwitchViewModel configures.
        /// </summary>
        public CustomSwitch<ChartFilterWithCustomFilterVm> CustomSwitch
        {
            get { return ChartTimeSwitch; }
        }
    }
}
