/*
 * Switch offering five history time frames, labelled from HistoryTimeFrame OneHour up to
 * TwentyFourHours, with the first option selected at start.
 */
using Velledex.DeltaVMobile.ViewModels;

namespace Velledex.DeltaVMobile.Custom {
    public class CustomChartTimeSwitch<T> : CustomSwitch<T> {
        public CustomChartTimeSwitch() {

            var timeFrameOptions = GetOptions<T>();

            // CustomSwitch builds its buttons when ViewModel is assigned while its field is still
            // null, so the options and selection must already be in the model at this point.
            ViewModel = new CustomSwitchViewModel<T>(timeFrameOptions) {
                SelectedSwitchOption = timeFrameOptions[0]
            };
        }

        public CustomSwitchOption<TInner>[] GetOptions<TInner>() {

            // Array index sets the button order from left to right; no option gets a Filter.
            CustomSwitchOption<TInner>[] timeFrameOptions = new CustomSwitchOption<TInner>[5];
            timeFrameOptions[4] = new CustomSwitchOption<TInner>() { Label = HistoryTimeFrame.TwentyFourHours.DisplayName };
            timeFrameOptions[3] = new CustomSwitchOption<TInner>() { Label = HistoryTimeFrame.TwelveHours.DisplayName };
            timeFrameOptions[2] = new CustomSwitchOption<TInner>() { Label = HistoryTimeFrame.SixHours.DisplayName };
            timeFrameOptions[1] = new CustomSwitchOption<TInner>() { Label = HistoryTimeFrame.TwoHours.DisplayName };
            timeFrameOptions[0] = new CustomSwitchOption<TInner>() { Label = HistoryTimeFrame.OneHour.DisplayName };

            return timeFrameOptions;
        }
    }
}
