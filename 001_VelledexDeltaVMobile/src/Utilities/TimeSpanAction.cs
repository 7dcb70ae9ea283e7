using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// An action that is due once its interval has passed since it last ran; one that has never
    /// run is due at once. A timer tick may come a few milliseconds before a whole interval has
    /// passed, so half a second of slack keeps an action due on the tick its interval ends on.
    /// </summary>
    public class TimeSpanAction
    {
        private static readonly TimeSpan Slack = TimeSpan.FromMilliseconds(500);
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
            return DateTime.UtcNow - _lastActivation + Slack >= ActivationInterval;
        }

        public Task Activate()
        {
            _lastActivation = DateTime.UtcNow;
            return RunOnMainThread ? Device.InvokeOnMainThreadAsync(_action) : _action();
        }
    }
}
