/*
 * Declares two enums, one of orientation values and one of error recovery choices.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public enum Orientation
    {
        Unknown,
        Portrait,
        Landscape,
        All
    }

    public enum ErrorRecoveryOption
    {
        Retry,
        Abort,
        NavigateToRoot
    }
}
