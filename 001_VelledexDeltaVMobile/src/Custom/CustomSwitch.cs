/*
 * Segmented control: a horizontal row of bordered CustomSwitchButtons, one per option in the view
 * model, built when ViewModel is first assigned. A click runs OptionClickedCommand, which calls
 * SelectionChangedUpdateUiHandler. That handler disables the buttons, stores the new selection,
 * repaints every button's State, awaits the CustomSwitchItemChanged interaction and re-enables the
 * buttons. The command and the interaction are static on CustomSwitchViewModel<T>, so every
 * CustomSwitch<T> of the same T shares them.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomSwitch<T> : StackLayout
    {
        private CustomSwitchViewModel<T> _viewModel;
        public CustomSwitch()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 0;
            // StackLayout consumes spacing from its calculated consumed sizes. Setting Height used for buttons
            HeightRequest = 44;

            // Each construction replaces the static command for that T. Buttons capture the value
            // it holds when SetupLayout runs, so they call the handler of the switch constructed
            // most recently before then.
            CustomSwitchViewModel<T>.OptionClickedCommand = new Command(async param =>
            {
                await SelectionChangedUpdateUiHandler(param);
            });
        }

        protected void SetupLayout()
        {

            // An empty option list throws, so a view model must carry its options before it is
            // assigned.
            if (ViewModel.SwitchOptions.Any())
            {
                foreach (var option in ViewModel.SwitchOptions)
                {
                    var optionBtn = new CustomSwitchButton
                    {
                        State = ViewModel.IsSelected(option)
                            ? CustomSwitchButton.CustomSwitchOptions.Active
                            : CustomSwitchButton.CustomSwitchOptions.Inactive,
                        Text = option.Label,
                        Command = CustomSwitchViewModel<T>.OptionClickedCommand,
                        CommandParameter = option
                    };

                    // Later changes to the option's Label are pushed into the button text.
                    option.WhenAnyValue(x => x.Label).InvokeCommand(ReactiveUI.ReactiveCommand.Create((string x) =>
                    {
                        optionBtn.Text = x;
                    }));

                    // Taken from the text at creation and not updated later; for example, a label
                    // "Six Hours" gives "BtnSixHours".
                    optionBtn.AutomationId = "Btn" + optionBtn.Text.Replace(" ","");

                    SetTabItemWidth(optionBtn);

                    var optionContainer = new ContentView
                    {
                        Content = optionBtn,
                    };

                    // The 1-unit padding over the grey background draws the border.
                    // GetOptionButton relies on this exact nesting of border, container and
                    // button.
                    var border = new ContentView
                    {
                        BackgroundColor = Color.FromHex("#9B9B9B"),
                        Padding = 1,
                        Content = optionContainer
                    };

                    Children.Add(border);
                }
            }
            else
            {
                throw new Exception("No options provided to the CustomSwitch. Please add some SelectionOptions.");
            }
        }

        private void SetTabItemWidth(CustomSwitchButton customSwitchButton)
        {
            // Platform specific stylings. We need the tabs to be a fixed width.
            var optionCount = ViewModel.SwitchOptions.Count();
            // Five options on Android give each button a width of 50, and two options give 150 on
            // any platform. Three options keep their natural width.
            if (optionCount > 3 && Device.RuntimePlatform == "Android")
            {
                customSwitchButton.WidthRequest = 50;
            }

            if (optionCount == 2)
            {
                customSwitchButton.WidthRequest = 150;
            }
        }

        public async Task Deselect()
        {
            // Null selects nothing, so every button turns Inactive and the interaction is skipped.
            await SelectionChangedUpdateUiHandler(null);
        }

        public async Task SelectionChangedUpdateUiHandler(object obj)
        {
            var newlySelectedOption = obj as CustomSwitchOption<T>;
            // Uses reference comparison, so clicking the option that is already selected does
            // nothing.
            if (newlySelectedOption != ViewModel.SelectedSwitchOption)
            {
                // The buttons stay disabled while the interaction is awaited, so a second click
                // can't start an overlapping update. If Handle throws, the re-enable step is not
                // reached.
                SetButtonsEnabledProperty(false);

                ViewModel.SelectedSwitchOption = newlySelectedOption;

                for (var i = 0; i < ViewModel.SwitchOptions.Count(); i++)
                {
                    var option = ViewModel.SwitchOptions[i];
                    var optionBtn = GetOptionButton(i);
                    optionBtn.State = ViewModel.IsSelected(option)
                        ? CustomSwitchButton.CustomSwitchOptions.Active
                        : CustomSwitchButton.CustomSwitchOptions.Inactive;
                }

                if (obj != null)
                {
                    await CustomSwitchViewModel<T>.CustomSwitchItemChanged.Handle(this);
                }

                SetButtonsEnabledProperty(true);
            }


        }

        public void SetButtonsEnabledProperty(bool value)
        {
            // Assumes Children holds only the option borders, in the same order as SwitchOptions.
            for (var i = 0; i < Children.Count(); i++)
            {
                GetOptionButton(i).IsEnabled = value;
            }

        }

        public CustomSwitchButton GetOptionButton(int optionIndex)
        {
            return (CustomSwitchButton) ((ContentView) ((ContentView) Children[optionIndex]).Content).Content;
        }

        public CustomSwitchViewModel<T> ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Only the first assignment builds buttons. Replacing the model later leaves the
                // existing buttons and their options in place.
                var callSetUi = _viewModel == null;
                _viewModel = value;

                if (callSetUi)
                {
                    SetupLayout();
                }
            }
        }
    }
}
