/*
 * Declares a mapping from an error description string to an AuthRequestResponse value.
 */
using Velledex.DeltaVMobile.Models;

namespace Velledex.DeltaVMobile.Utilities
{
    public interface IErrorDescriptionInterpreter
    {
        AuthRequestResponse InterpretErrorDescription(string errorDescription);
    }
}
