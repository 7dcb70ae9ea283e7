/*
 * Declares an asynchronous check whether a URI can be opened and a call that opens it.
 */
using System;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IExternalApplicationLauncher
    {
        Task<bool> CanOpenAsync (Uri uri);
        Task OpenAsync (Uri uri);
    }
}
