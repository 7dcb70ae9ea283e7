using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// An action that is due once its interval has passed since it last ran; one that has never
    /// run is due at once.
    /// </summary>
    public class TimeSpanAction
    {
        private readonly Func<Task> _action;
        private DateTime _lastActivation = DateTime.MinValue;

        public TimeSpanAction(bool runOnMainThread, TimeSpan activationInterval, Func<Task> action)
        {
            RunOnMainThread = runOnMainThread;
            ActivationInterval = activationInterval;
            _action = action;
        }

        public bool RunOnMainThread { get; }

        public TimeSpan ActivationInterval { get; }

        public bool WaitingToBeActivated()
        {
            return DateTime.UtcNow - _lastActivation >= ActivationInterval;
        }

        public Task Activate()
        {
            _lastActivation = DateTime.UtcNow;
            return RunOnMainThread ? Device.InvokeOnMainThreadAsync(_action) : _action();
        }
    }
}
