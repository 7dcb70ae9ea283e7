/*
 * Implements the device interface for Android. It provides a per-install identifier, saved logins
 * and send keys, and version and model strings. Identifier calls go to DeviceIdStorage and
 * credential calls go to CredentialStorage, and both sit on secure storage. The constructor first
 * moves login data out of the older store, then resolves the device-info service from the Splat
 * locator and reads the model once. The locator must therefore already hold an IDeviceInfoWrapper
 * when an instance is built.
 */
using System;
using Splat;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.D.Droid
{
    public class AndroidDevice : IDevice
    {
        public const int FIX_DAY_LIGHT_SAVINGS = -1;

        public readonly IDeviceInfoWrapper _deviceInfo;
        readonly DeviceIdStorage _deviceIdStorage;
        readonly CredentialStorage _credentialStorage;
        readonly string _model;

        public AndroidDevice()
        {
            // Runs on every construction, before the storage objects exist. It swallows its own
            // errors, and it writes nothing when the old store is empty.
            AndroidSecureStorage.MigrateLoginData();

            _deviceInfo = Locator.Current.GetService<IDeviceInfoWrapper>();
            _deviceIdStorage = new DeviceIdStorage();
            _credentialStorage = new CredentialStorage();
            _model = _deviceInfo.GetModel();
        }

        public string GetId()
        {
            string uniqueId = _deviceIdStorage.Get();

            if (string.IsNullOrWhiteSpace(uniqueId))
            {
                // A missing or blank stored id gets a new GUID. Add returns an empty string when
                // the write fails, so this call then returns empty and the next call makes a
                // different GUID.
                uniqueId = _deviceIdStorage.Add(Guid.NewGuid().ToString());
            }

            return uniqueId;
        }

        public string GetIdType()
        {
            return "PhoneGen";
        }

        public void SaveCredentials(LoginCredentials loginCreds)
        {
            _credentialStorage.AddOrUpdate(loginCreds);
        }

        public void SaveSendKey(string server, string sendKey)
        {
            _credentialStorage.AddOrUpdateSendKey(server, sendKey);
        }

        /// <summary>
        /// The password comes from the copy held in memory by this instance's last SaveCredentials,
        /// not from storage. The overload taking a server does not add it.
        /// </summary>
        public LoginCredentials GetCredentials()
        {
            return _credentialStorage.GetCredentials();
        }

        public Dictionary<string, LoginCredentials> GetLoginInformation()
        {
            return _credentialStorage.GetLoginInformation();
        }

        public string GetSendKey(string server)
        {
            return _credentialStorage.GetSendKey(server);
        }

        public string GetAppVersion()
        {
            string version = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
            long versionCode = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionCode;
            // Joins the version name and the version code with a dot, so name 2.4 and code 57 give
            // 2.4.57.
            return $"{version}.{versionCode}";
        }

        public string GetDeviceType()
        {
            return _model;
        }

        public string GetOsVersion()
        {
            return _deviceInfo.GetOSVersion();
        }

        public bool IsModelToChangeSize()
        {
            // This is an exact, case-sensitive match of the model read at construction against the
            // listed strings. Any other model, an empty one included, returns false.
            if (   _model == "SM-G935F"
                || _model == "SM-G9350"
                || _model == "SM-G935T"
                || _model == "SM-G935S"
                || _model == "SM-G935K"
                || _model == "SM-G935L"
                || _model == "SM-G935P"
                || _model == "SM-G935A"
                || _model == "SM-G9359"
                || _model == "SM-G9358"
                || _model == "SM-G935R4"
                || _model == "SM-G935V"
                || _model == "SM-G935FD"
                || _model == "SM-G935W8"

                // Galaxy S7
                || _model == "SM-G930F"
                || _model == "SM-G930FD"
                || _model == "SM-G930W8"
                || _model == "SM-G930S"
                || _model == "SM-G930K"
                || _model == "SM-G930L"
                || _model == "SM-G9300"
                || _model == "SM-G930V"
                || _model == "SM-G930A"
                || _model == "SM-G930AZ"
                || _model == "SM-G930P"
                || _model == "SM-G930T"
                || _model == "SM-G930R4"
                || _model == "SM-G9308"
                || _model == "SM-G930U"
                )
            {
                return true;
            }

            return false;
        }

        public LoginCredentials GetCredentials(string server)
        {
            return _credentialStorage.GetCredential(server);
        }

        public Task SendFeedBack(Uri uri, Func<Task> errorCallback)
        {
            return ExternalApplicationLauncherHelper.LaunchUri(uri, errorCallback);
        }
    }
}
