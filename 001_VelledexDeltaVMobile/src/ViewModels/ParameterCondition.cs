using Velledex.DeltaVMobile.Extensions;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    /// <summary>
    /// Holds only a condition name; the shown code reads or writes nothing else on it.
    /// </summary>
    public class ParameterCondition
    {
        public string ConditionName { get; set; }
    }
}
