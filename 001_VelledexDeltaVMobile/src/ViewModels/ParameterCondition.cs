using Velledex.DeltaVMobile.Extensions;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    /// <summary>
    /// Holds one condition name.
    /// </summary>
    public class ParameterCondition
    {
        public string ConditionName { get; set; }
    }
}
