/*
 * Sets up the Splat service locator from a given assembly at startup, and seeds demo data when
 * asked. The constructor registers services first, then the navigation service with the assembly's
 * view models, then the portrait locks. That order is required because the lock step resolves
 * Config, which the first step registers. Types marked with DefaultRegistrationAttribute are
 * registered by reflection before the explicit registrations. An explicit registration for the
 * same service type is therefore added later, and Splat's GetService returns the most recent one.
 * SeedDemoData wipes the demo Realm store, opens a Realm on it, and hands off to
 * CannedDataBootstrapper to import the canned data.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using ReactiveUI;
using Realms;
using Splat;
using Velledex.DeltaVMobile.Infrastructure.Caching;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.CannedData;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.Infrastructure.Notifications;

namespace Velledex.DeltaVMobile.Infrastructure.Startup
{
    public class ApplicationBootstrapper : IEnableLogger
    {
        private readonly Assembly _assembly;

        public ApplicationBootstrapper(Assembly assembly)
        {
            _assembly = assembly;

            RegisterDependencies();
            RegisterViewModels();
            RegisterOrientationLocks();
        }

        private void RegisterDependencies()
        {
            ScanForDefaultRegistrations();

            // Three lifetimes are mixed here. RegisterLazySingleton builds one instance on the
            // first resolve, and RegisterConstant stores an instance built now. Register runs its
            // factory on every resolve, so HttpClient, ShareViewHelper, AuthService,
            // ApiDataService and DeviceInfoWrapper are new objects each time.
            Locator.CurrentMutable.RegisterLazySingleton(() => new InMemoryCacheService(), typeof(ICacheService));
            Locator.CurrentMutable.RegisterConstant(new DataFactory(), typeof(IDataFactory));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DeviceOrientation(), typeof(DeviceOrientation));
            // Config.GetInstance is passed as the factory, so the locator hands out whatever that
            // method returns, resolved once.
            Locator.CurrentMutable.RegisterLazySingleton(Config.GetInstance, typeof(Config));
            Locator.CurrentMutable.Register(RegisterHttpClient, typeof(HttpClient));
            Locator.CurrentMutable.Register(() => new ShareViewHelper(), typeof(ShareViewHelper));
            Locator.CurrentMutable.Register(() => new ApiDataService(), typeof(IRemoteNotificationService));
            Locator.CurrentMutable.Register(() => new AuthService(), typeof(IAuthService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new AppInfoService(), typeof(AppInfoService));
            Locator.CurrentMutable.Register(() => new DeviceInfoWrapper(), typeof(IDeviceInfoWrapper));
            Locator.CurrentMutable
                .RegisterLazySingleton(() => new ErrorDescriptionInterpreter(), typeof(IErrorDescriptionInterpreter));
            Locator.CurrentMutable.RegisterConstant(new HttpClientService(), typeof(IHttpClientService));
            Locator.CurrentMutable
                .RegisterLazySingleton(() => new CannedHistoryDataService(), typeof(CannedHistoryDataService));
            Locator.CurrentMutable
                .RegisterLazySingleton(() => new ExternalApplicationLauncher(), typeof(IExternalApplicationLauncher));
        }

        private void ScanForDefaultRegistrations()
        {
            var registrableTypes = _assembly.DefinedTypes
                .Where(type => type.GetCustomAttribute<DefaultRegistrationAttribute>() != null)
                .Select(typeInfo => typeInfo.AsType());

            foreach (Type type in registrableTypes)
            {
                // DeclaredConstructors lists every constructor the type declares; a type with no
                // parameterless instance constructor stops startup with NotSupportedException.
                if (type.GetTypeInfo().DeclaredConstructors.SingleOrDefault(ctor => !ctor.IsStatic && ctor.GetParameters().Length == 0) == null)
                {
                    throw new NotSupportedException(
                        "Scanned registration currently only supports classes with default constructors.");
                }

                // The loop variable is captured per iteration, so each factory creates its own
                // type, and a new instance is created on every resolve.
                Locator.CurrentMutable.Register(() => Activator.CreateInstance(type), type);
            }
        }

        private HttpClient RegisterHttpClient()
        {
            // 25,600,000 bytes is about 24.4 MiB of buffered response, and the timeout is 10
            // minutes. A registered HttpMessageHandler, if any, is looked up on each resolve and
            // used for the client.
            var responseContentBufferSize = 25600000;
            const double TIMEOUT = 10;
            var handler = (HttpMessageHandler) Locator.Current.GetService(typeof(HttpMessageHandler));
            if (handler == null)
            {
                return new HttpClient
                {
                    MaxResponseContentBufferSize = responseContentBufferSize,
                    Timeout = TimeSpan.FromMinutes(TIMEOUT),
                };
            }

            return new HttpClient(handler)
            {
                MaxResponseContentBufferSize = responseContentBufferSize,
                Timeout = TimeSpan.FromMinutes(TIMEOUT),
            };
        }

        private void RegisterViewModels()
        {
            var navigationService = new NavigationService<ReactiveObject>();
            navigationService.RegisterViewModels(_assembly);
            // Registered as a constant, so every resolve returns this one navigation service with
            // its view model registrations.
            Locator.CurrentMutable.RegisterConstant(navigationService, typeof (INavigationService<ReactiveObject>));
        }

        private void RegisterOrientationLocks()
        {
            var config = Locator.Current.GetService<Config>();

            // ToList materialises the scan before the loop adds the full type names of pages
            // carrying LockPotraitOrientationAttribute to Config.PagesLockedToPortrait.
            foreach (var pageTypeName in _assembly.DefinedTypes
                .Where(type => type.GetCustomAttribute<LockPotraitOrientationAttribute>() != null)
                .Select(typeInfo => typeInfo.AsType().FullName).ToList())
            {
                config.PagesLockedToPortrait.Add(pageTypeName);
            }
        }

        public Task SeedDemoData()
        {
            var store = Locator.Current.GetService<DemoDataRealmStore>();

            try
            {
                // A failed delete is reported and swallowed, so seeding continues on whatever
                // store remains.
                store.DeleteStore();
            }
            catch (Exception e)
            {
                e.Report<ApplicationBootstrapper>(nameof(SeedDemoData),"catching exception in ApplicationBootstrapper/SeedDemoData");
            }

            Realm.GetInstance(store.GetDatabaseName()); // initializes realm access...should be a better way, but otherwise second screen data population fails
            // Returns the seeding task without awaiting it, so the caller has to await it to know
            // when the demo data is in place.
            return new CannedDataBootstrapper(_assembly).InitializeDataIfNotCached();
        }
    }
}
