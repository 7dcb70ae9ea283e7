/*
 * Declares saving a certificate under a name from its raw byte contents.
 */
namespace Velledex.DeltaVMobile.Custom
{
    public interface ICustomStoreCert
    {
        void SaveCertFile(string name, byte[] data);
    }
}
