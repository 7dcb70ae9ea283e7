using System;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public delegate void DateTimeChangedHandler(object sender);

    /// <summary>
    /// A button showing a date and time. Tapping it opens its date picker, then its time picker;
    /// both are laid out by the page beside the button and stay hidden.
    /// </summary>
    public class DateTimePicker : Button
    {
        public DateTimePicker()
        {
            // Starts where the chart filter's start does: today at midnight.
            DatePicker = new DatePicker { IsVisible = false, Date = DateTime.Today, MaximumDate = DateTime.Today };
            TimePicker = new TimePicker { IsVisible = false };
            DateTime = DatePicker.Date + TimePicker.Time;
            Text = DateTime.ToString("d-MMM-yy h:mm tt").ToUpper();

            Clicked += (sender, e) => DatePicker.Focus();
            DatePicker.DateSelected += (sender, e) =>
            {
                UpdateDateTime();
                TimePicker.Focus();
            };
            TimePicker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    UpdateDateTime();
                }
            };
        }

        public event DateTimeChangedHandler DateTimeChanged;

        public DatePicker DatePicker { get; }

        public TimePicker TimePicker { get; }

        public DateTime DateTime { get; private set; }

        private void UpdateDateTime()
        {
            DateTime = DatePicker.Date + TimePicker.Time;
            Text = DateTime.ToString("d-MMM-yy h:mm tt").ToUpper();
            DateTimeChanged?.Invoke(this);
        }
    }
}
