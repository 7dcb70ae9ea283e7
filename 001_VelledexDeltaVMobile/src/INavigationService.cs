using System.Threading.Tasks;

namespace Velledex.DeltaVMobile
{
    /// <summary>
    /// Navigates by view model: each view model is shown on the page that is IViewFor it.
    /// </summary>
    public interface INavigationService<T> where T : class
    {
        Task PushAsync(T viewModel);

        Task PopAsync();

        Task PopToRootAsync(bool animated);

        /// <summary>
        /// Opened from a notification: the home page becomes the new root, with the view model's
        /// page pushed on top of it.
        /// </summary>
        Task PushWithNewMainPageFromPushAsync(T viewModel, T homeViewModel);

        /// <summary>
        /// Opened from a shared link: the home page becomes the new root, with the view model's
        /// page pushed on top of it.
        /// </summary>
        Task PushWithNewMainPageFromShareViewAsync(T viewModel, T homeViewModel);
    }
}
