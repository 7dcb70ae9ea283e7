/*
 * Home list entry for a watch list; Items starts empty and is filled by appending.
 */
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.ViewModels.HomePage
{
    [DefaultRegistration] 
    public class WatchListViewModel : HomeViewModel
    {
        public List<WatchListItemViewModel> Items { get; } = new List<WatchListItemViewModel>();
    }
}
