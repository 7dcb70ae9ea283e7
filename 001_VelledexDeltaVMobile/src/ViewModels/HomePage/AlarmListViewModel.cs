/*
 * Holds the alarm rows for a home page view as a list whose instance never changes; only its
 * contents do.
 */
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using ReactiveUI;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.ViewModels.HomePage
{
    [DefaultRegistration]
    public class AlarmListViewModel : HomeViewModel
    {
        public List<AlarmListItemViewModel> Alarms { get; } = new List<AlarmListItemViewModel>();
    }
}
