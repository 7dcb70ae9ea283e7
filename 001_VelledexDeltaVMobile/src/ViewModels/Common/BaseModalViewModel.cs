/*
 * Gives modal view models a ModalClosed event, which subclasses raise through
 * RaiseModalClosedEvent with the view model that closed.
 */
namespace Velledex.DeltaVMobile.ViewModels.Common
{
    public abstract class BaseModalViewModel<T> : BaseAppViewModel where T : BaseAppViewModel
    {
        public delegate void ModalViewModelClosedDelegate(T vm);
        public event ModalViewModelClosedDelegate ModalClosed;

        protected void RaiseModalClosedEvent(T vm)
        {
            ModalClosed?.Invoke(vm);
        }
    }
}
