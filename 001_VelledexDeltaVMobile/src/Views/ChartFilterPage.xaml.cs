/*
 * Lets the user pick a start date and time and a duration for a chart filter, and pushes both into
 * a ChartFilterViewModel. The constructor builds a DateTimePicker into DateAndTimePickerLayout and
 * wires every child of DurationButtons as a duration button. A click marks the matching buttons
 * selected and copies the duration into the view model. OnAppearing takes BindingContext from
 * ViewModel, so ViewModel must be set before the page appears, and it re-reads the selected
 * button's duration.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Custom;
using ReactiveUI;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChartFilterPage : OrientationAwarePage, IViewFor<ChartFilterViewModel>
    {
        /// <summary>
        /// Set by OnAppearing and cleared by OnDisappearing; OnLandscape returns early while it is
        /// false.
        /// </summary>
        private bool _isCurrentlyAppeared;
        private List<ChartFilterDurationButton> durationButtonList = new List<ChartFilterDurationButton>();

        public ChartFilterPage ()
		{
			InitializeComponent ();

            AddDateTimePicker();
            RegisterDurationButtons();
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
        }

        protected override void OnAppearing()
        {
            BindingContext = ViewModel;

            ContentWrapper.IsVisible = true;
            //set duration, since for some reason the button value binding is always reset
            (BindingContext as ChartFilterViewModel).Duration = durationButtonList.FirstOrDefault(x => x.IsSelected)?.Duration ?? 0;

            _isCurrentlyAppeared = true;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _isCurrentlyAppeared = false;

            base.OnDisappearing();
        }

        protected override void OnLandscape()
        {
            if (!_isCurrentlyAppeared) { return; }

            base.OnLandscape();

            SetTitleBarVisibility(true);
        }

        private void AddDateTimePicker()
        {
            var picker = new DateTimePicker();
            picker.DateTimeChanged += DateTimePicker_DateTimeChanged;

            // The picker's DatePicker and TimePicker go in the stack above the picker itself,
            // centred vertically.
            StackLayout dateTimeStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    picker.DatePicker,
                    picker.TimePicker,
                    picker
                }
            };
            DateAndTimePickerLayout.Children.Add(dateTimeStack);
        }

        private void DateTimePicker_DateTimeChanged(object sender)
        {
            // The view model cast assumes BindingContext was already set, which OnAppearing does.
            if(sender is DateTimePicker)
            {
                (BindingContext as ChartFilterViewModel).StartDateTime = (sender as DateTimePicker).DateTime;
            }
        }

        private void RegisterDurationButtons()
        {
            foreach(var child in DurationButtons.Children)
            {
                // A child that is not a ChartFilterDurationButton becomes null and the next line
                // throws, so DurationButtons must hold only these buttons.
                var durationButton = child as ChartFilterDurationButton;
                durationButton.Clicked += DurationButton_Clicked;
                durationButtonList.Add(durationButton);
            }
        }

        private void DurationButton_Clicked(object sender, System.EventArgs e)
        {
            var button = (sender as ChartFilterDurationButton);

            // ToList forces the lazy Select to run; every button whose Duration equals the clicked
            // one's is selected and the rest are cleared, so buttons sharing a duration are
            // selected together.
            durationButtonList.Select(x =>
            {
                x.IsSelected = button.Duration == x.Duration;
                return x;
            }).ToList();

            (BindingContext as ChartFilterViewModel).Duration = button.Duration;
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Assigning any other type through IViewFor throws InvalidCastException from this
            // cast.
            set { this.ViewModel = (ChartFilterViewModel)value; }
        }

        public ChartFilterViewModel ViewModel { get; set; }
    }
}
