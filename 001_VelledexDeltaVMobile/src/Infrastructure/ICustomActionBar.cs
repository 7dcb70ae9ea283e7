/*
 * Declares one operation that sets the action bar title to the given text.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface ICustomActionBar
    {
        void SetTitleActionBar(string text);
    }
}
