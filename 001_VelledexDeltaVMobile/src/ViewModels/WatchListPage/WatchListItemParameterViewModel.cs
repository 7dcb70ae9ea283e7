/*
 * Holds one watch row's parameter path and hierarchy path, which the page search matches against.
 */
using Velledex.DeltaVMobile.Infrastructure;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels.WatchListPage
{
    [DefaultRegistration]
    public class WatchListItemParameterViewModel : ReactiveObject
    {
        public string Path { get; set; }

        public string HierarchyPath { get; set; }
    }
}
