/*
 * Declares a factory whose single method hands out an IDataService instance.
 */
namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IDataFactory
    {
        IDataService GetDataService();
    }
}
