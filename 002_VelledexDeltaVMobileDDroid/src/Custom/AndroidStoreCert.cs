/*
 * Writes certificate bytes into a Certificates folder under the app data directory, then asks
 * Android to open the file as an X.509 certificate so the user can install it. SaveCertFile
 * creates the folder when it is absent and writes name.cer, overwriting any file of that name. It
 * also sets the shared context field, which LaunchInstallExperience needs for the FileProvider and
 * StartActivity calls. The private method must therefore run only after that assignment.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Support.V4.Content;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Java.IO;
using Java.Nio;
using Java.Security.Cert;
using Splat;
using Xamarin.Essentials;
namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class AndroidStoreCert : ICustomStoreCert
    {
        private Context context;
        private const string CERTIFICATES_FOLDER = "Certificates/";

        public void SaveCertFile(string name, byte[] data)
        {
            var deviceUtils = Locator.Current.GetService<IDevice>();
            int[] osVersion = System.Array.ConvertAll(deviceUtils.GetOsVersion().Split('.'), int.Parse);

            context = Application.Context;

            if (!System.IO.Directory.Exists(System.IO.Path.Combine(FileSystem.AppDataDirectory, CERTIFICATES_FOLDER)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(FileSystem.AppDataDirectory,
                    CERTIFICATES_FOLDER));
            }

            string filePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, CERTIFICATES_FOLDER + name + ".cer");
            System.IO.File.WriteAllBytes(filePath, data);
            LaunchInstallExperience(filePath);
        }

        private void LaunchInstallExperience(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                // A content URI from the FileProvider, together with the read-permission flag
                // added below, lets the viewing app open a file kept in private app storage.
                var certUri = FileProvider.GetUriForFile(context, "com.velledex.deltavmobile.fileprovider",
                    new Java.IO.File(filePath));

                Intent intent = new Intent(Intent.ActionView);
                intent.AddFlags(ActivityFlags.NewTask);
                intent.SetDataAndType(certUri, "application/pkix-cert");
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.AddFlags(ActivityFlags.NewDocument);
                context.StartActivity(intent);
            }
        }

    }
}
