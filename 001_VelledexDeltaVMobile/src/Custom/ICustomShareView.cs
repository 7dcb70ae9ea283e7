/*
 * Declares an asynchronous request to show a sharing dialog for a given URL.
 */
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Custom
{
    public interface ICustomShareView
    {
        Task ShowShareDialog(string url);
    }
}
