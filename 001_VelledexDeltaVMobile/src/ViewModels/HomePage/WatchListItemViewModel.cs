/*
 * Holds one watch list item's module name and friendly name, both matched by the home list search.
 */
using Velledex.DeltaVMobile.Custom;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels.HomePage
{
    [DefaultRegistration]
    public class WatchListItemViewModel : ReactiveObject
    {
        public string ModuleName { get; set; }

        public string FriendlyName { get; set; }
    }
}
