/*
 * Maps view models to the pages that display them, and pushes and pops those pages.
 * RegisterViewModels must run first: it fills _pageTypes from an assembly, and every push goes
 * through CreatePage, which throws for a view model type with no entry. All navigation is
 * marshalled to the main thread. The navigation stack is read from the current main page at each
 * call, so once PushWithNewMainPageAsync swaps the main page, later calls act on the new page's
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile
{
    /// <summary>
    /// Maps each view model type to the page type that is IViewFor it, and pushes and pops those
    /// pages on the navigation page that is the application's main page, on the main thread.
    /// </summary>
    public class NavigationService<T> : INavigationService<T> where T : class
    {
        /// <summary>
        /// Keyed by the exact view model type, and looked up with viewModel.GetType(). A subclass
        /// of a registered view model is not found, because the lookup has no fallback to base
        /// types. If two pages claim the same view model, the one later in DefinedTypes order wins.
        /// </summary>
        private readonly Dictionary<Type, Type> _pageTypes = new Dictionary<Type, Type>();

        public void RegisterViewModels(Assembly assembly)
        {
            foreach (var pageType in assembly.DefinedTypes.Where(type => !type.IsAbstract && typeof(Page).IsAssignableFrom(type)))
            {
                // Only the first constructed IViewFor<> counts, so a page implementing it for two
                // view models is registered for only one of them. The non-generic IViewFor is not
                // a constructed generic type and is skipped.
                var viewFor = pageType.ImplementedInterfaces.FirstOrDefault(type =>
                    type.IsConstructedGenericType && type.GetGenericTypeDefinition() == typeof(IViewFor<>));

                if (viewFor != null)
                {
                    // For example, a page implementing IViewFor<DeviceTermsAndConditionsViewModel>
                    // is stored under DeviceTermsAndConditionsViewModel.
                    _pageTypes[viewFor.GenericTypeArguments[0]] = pageType.AsType();
                }
            }
        }

        public Type GetPageType(Type viewModelType)
        {
            if (_pageTypes.TryGetValue(viewModelType, out var pageType))
            {
                return pageType;
            }

            throw new InvalidOperationException($"No page is registered for {viewModelType.Name}.");
        }

        public Task PushAsync(T viewModel)
        {
            // CreatePage runs inside the main-thread delegate. A missing registration therefore
            // throws there and faults the returned task instead of throwing to the caller.
            return Device.InvokeOnMainThreadAsync(() => Navigation.PushAsync(CreatePage(viewModel)));
        }

        public Task PopAsync()
        {
            return Device.InvokeOnMainThreadAsync(() => Navigation.PopAsync());
        }

        public Task PopToRootAsync(bool animated)
        {
            return Device.InvokeOnMainThreadAsync(() => Navigation.PopToRootAsync(animated));
        }

        public Task PushWithNewMainPageFromPushAsync(T viewModel, T homeViewModel)
        {
            return PushWithNewMainPageAsync(viewModel, homeViewModel);
        }

        public Task PushWithNewMainPageFromShareViewAsync(T viewModel, T homeViewModel)
        {
            return PushWithNewMainPageAsync(viewModel, homeViewModel);
        }

        private Task PushWithNewMainPageAsync(T viewModel, T homeViewModel)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                // The main page is replaced before Navigation is read. The push therefore goes
                // onto the stack of whatever main page SetMainPage leaves in place.
                App.SetMainPage(CreatePage(homeViewModel));
                return Navigation.PushAsync(CreatePage(viewModel));
            });
        }

        private static INavigation Navigation => Application.Current.MainPage.Navigation;

        private Page CreatePage(T viewModel)
        {
            var pageType = GetPageType(viewModel.GetType());
            // A page registered in the Splat locator is used first. Otherwise the page needs a
            // public parameterless constructor. The cast to IViewFor holds because IViewFor<T>
            // extends it.
            var page = (Page)(Locator.Current.GetService(pageType) ?? Activator.CreateInstance(pageType));
            ((IViewFor)page).ViewModel = viewModel;
            return page;
        }
    }
}
