/*
 * Holds a list of options of type T and the single selected option. Selection accepts only null or
 * an option that is already in the list.
 */
using Velledex.DeltaVMobile.Custom;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class CustomSwitchViewModel<T> : ReactiveObject
    {
        /// <summary>
        /// This is static, so it is shared by every instance with the same T.
        /// </summary>
        public static readonly Interaction<CustomSwitch<T>, bool> CustomSwitchItemChanged = new Interaction<CustomSwitch<T>, bool>();

        public CustomSwitchViewModel(IList<CustomSwitchOption<T>> switchOptions)
        {
            SwitchOptions = switchOptions;
        }

        private CustomSwitchOption<T> _selectedSwitchOption;
        public CustomSwitchOption<T> SelectedSwitchOption
        {
            get => _selectedSwitchOption;
            set
            {
                // A value not found in the list by == is ignored silently; the selection stays
                // unchanged and no notification is raised.
                if (value is null || SwitchOptions.Any(x => x == value))
                {
                    this.RaiseAndSetIfChanged(ref _selectedSwitchOption, value);
                }
            }
        }

        public IList<CustomSwitchOption<T>> SwitchOptions { get; private set; }

        /// <summary>
        /// This is static and shared across instances in the same way as the interaction.
        /// </summary>
        public static ICommand OptionClickedCommand { get; set; }

        public bool IsSelected(CustomSwitchOption<T> option)
        {
            // A null on either side gives false, so two nulls do not count as selected.
            if (SelectedSwitchOption == null || option == null)
            {
                return false;
            }
            return SelectedSwitchOption == option;
        }
    }
}
