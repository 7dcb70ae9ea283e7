/*
 * Grey-outlined square toggle button for picking a chart time window. Each click flips IsSelected,
 * which binds two-way by default so a bound view model sees the change. Duration holds the window
 * length in hours and is turned into the button text when the binding context changes.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class ChartFilterDurationButton : Button
    {
        /// <summary>
        /// Defaults to false and TwoWay, so a binding without an explicit mode writes click toggles
        /// back to its source; with no change callback, the button itself does not restyle when the
        /// value changes.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
       BindableProperty.Create(propertyName: "IsSelected",
                                                              returnType: typeof(bool),
                                                              declaringType: typeof(ChartFilterDurationButton),
                                                              defaultValue: false,
                                                              defaultBindingMode: BindingMode.TwoWay,
                                                              propertyChanged: null);

        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(propertyName: "Duration",
                                                                   returnType: typeof(int),
                                                                   declaringType: typeof(ChartFilterDurationButton),
                                                                   defaultValue: 0);
       
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public int Duration
        {
            get { return (int)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public ChartFilterDurationButton()
        {
           
            HeightRequest = 50;
            FontSize = 14;
            BorderWidth = 2;
            CornerRadius = 0;
            BackgroundColor = Color.Transparent;
            BorderColor = Color.FromRgb(155, 155, 155);
            TextColor = Color.FromRgb(155, 155, 155);
            Clicked += ChartFilterDurationButton_Clicked;
            
        }

        /// <summary>
        /// Toggles rather than sets, so a second click on the same button deselects it.
        /// </summary>
        private void ChartFilterDurationButton_Clicked(object sender, System.EventArgs e)
        {
            IsSelected = !IsSelected;
        }

        ~ChartFilterDurationButton()
        {
            Clicked -= ChartFilterDurationButton_Clicked;
        }

        /// <summary>
        /// Text is built only here, from whatever Duration holds at that moment; e.g. Duration 24
        /// gives "24 HR", and the default 0 gives "0 HR".
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Text = Duration.ToString() + " HR";
        }
    }
}
