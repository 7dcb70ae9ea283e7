/*
 * Declares a read of a string preference value by its string key.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IAppPreference
    {
        string Get(string key);
    }
}
