/*
 * Keeps one string per subclass in Xamarin.Essentials secure storage, under the key that subclass
 * supplies. On a simulator it skips storage and returns the subclass's fixed value instead. Async
 * storage calls are blocked on, so every method is synchronous, and read or write errors become an
 * empty string rather than an exception. The static migration copies server logins from the older
 * Realm store into secure storage as one JSON dictionary, then deletes that store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.Utilities.Realm;
using Newtonsoft.Json;
using Splat;
using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.D.Droid
{
    public abstract class AndroidSecureStorage
    {
        public abstract string GetSimulatorValue();
        public abstract string GetKey();

        public string Get()
        {
            return IsSimulator() ? GetSimulatorValue() : GetRecordValue();
        }

        public virtual string Add(string value)
        {
            if (IsSimulator())
            {
                return GetSimulatorValue();
            }

            try
            {
                // Wait blocks until the write ends, and a failed write surfaces here as an
                // exception, which the catch below handles.
                SecureStorage.SetAsync(GetKey(), value).Wait();
            }
            catch (Exception)
            {
                // Any exception from the write returns an empty string. Callers treat that as a
                // failed add.
                return "";
            }

            return value;
        }

        public virtual string Update(string value)
        {
            if (IsSimulator())
            {
                return GetSimulatorValue();
            }

            return Add(value);
        }

        protected bool IsSimulator()
        {
            // The service is resolved from the locator on every call, so the check follows
            // whatever is registered at that moment.
            IDeviceInfoWrapper deviceInfoWrapper = Locator.Current.GetService<IDeviceInfoWrapper>();
            return deviceInfoWrapper.IsSimulator();
        }

        public static void MigrateLoginData()
        {
            try
            {
                MigrateFromRealmStore();
            }
            catch (Exception)
            {
            }
        }

        static void MigrateFromRealmStore()
        {
            try
            {
                var serverRealmStore = Locator.Current.GetService<ServerRealmStore>();
                IEnumerable<ServerAddress> serverRealmObjects = serverRealmStore.All<ServerAddressRealmObject, ServerAddress>(
                    ro => LoginInfoStorageHelper.MapRealmObjectListToStandaloneList(ro.ToList()));

                // An empty old store leaves nothing to migrate: no secure value is written and the
                // store is not deleted.
                if (serverRealmObjects.Count() == 0)
                {
                    return;
                }

                Dictionary<string, LoginCredentials> logins = LoginInfoStorageHelper.MapServerRealmObjectsToLoginCredentials(serverRealmObjects.ToList());
                string value = JsonConvert.SerializeObject(logins);
                SecureStorage.SetAsync("VelledexDeltaVLoginInformation", value).Wait();

                // The old store is deleted only after the write has finished. An exception at any
                // earlier step, the write included, skips the delete, so the next run tries the
                // migration again.
                serverRealmStore.DeleteStore();
            }
            catch (Exception)
            {
            }
        }

        protected virtual string GetRecordValue()
        {
            try
            {
                // A key that was never written comes back as null rather than an empty string, so
                // callers must check for both.
                return SecureStorage.GetAsync(GetKey()).Result;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
