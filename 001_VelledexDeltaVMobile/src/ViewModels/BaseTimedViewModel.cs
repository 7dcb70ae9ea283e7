using Velledex.DeltaVMobile.Utilities;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels
{
	/// <summary>
	/// Runs TimedActions on a shared timer that ticks at the shortest action interval;
	/// IntervalCommand can only execute while Interval is above zero.
	/// </summary>
	public abstract class BaseTimedViewModel : BaseAppViewModel
	{
		protected readonly List<TimeSpanAction> TimedActions = new List<TimeSpanAction>();
		protected CancellationTokenSource TimeCancellationTokenSource;
		bool _started;
		IDisposable _timerSubscription;

		protected BaseTimedViewModel()
		{
			// Subclasses add actions after this runs, so here the list is empty and Interval is
			// zero.
			Interval = GetMinimumInterval();
			TimeCancellationTokenSource = new CancellationTokenSource();
			var canExecute = this.WhenAny(x => x.Interval, y => y.Value > TimeSpan.Zero);

			IntervalCommand = ReactiveCommand.CreateFromTask(
				cancellationToken =>
				ExecuteOverdueTasksAsync(cancellationToken), canExecute);

			IntervalCommand.ThrownExceptions.Subscribe(exception =>
			{
				ReactiveCommandExceptionHandler(exception, nameof(IntervalCommand));
			});
		}

		public virtual void DisposeTask()
		{
			_timerSubscription?.Dispose();
			TimeCancellationTokenSource.Cancel();
		}

		async Task ExecuteOverdueTasksAsync(CancellationToken cancellationToken)
		{
			// Interval is set to zero for the whole run so overlapping timer ticks cannot execute
			// the command; it is set again even when an action throws.
			StopTimer();
			try
			{
				var dueActions = TimedActions.Where(x => x.WaitingToBeActivated()).ToList();
				// Actions not marked for the main thread finish before main-thread ones start.
				await Task.WhenAll(dueActions.Where(x => x.RunOnMainThread == false).Select(a => a.Activate()));
				await Task.WhenAll(dueActions.Where(x => x.RunOnMainThread == true).Select(a => a.Activate()));
			}
			finally
			{
				// A run that DisposeTask cancelled leaves the timer stopped until the page starts it again.
				if (!TimeCancellationTokenSource.IsCancellationRequested)
					KickStartTimer();
			}
		}

		public ReactiveCommand<Unit, Unit> IntervalCommand { get; set; }

		TimeSpan _interval;
		public TimeSpan Interval
		{
			get { return _interval; }
			set { this.RaiseAndSetIfChanged(ref _interval, value); }
		}

		/// <summary>
		/// After DisposeTask, as when its page appears again, the timed actions run with a new token.
		/// </summary>
		public virtual void KickStartTimer()
		{
			if (TimeCancellationTokenSource.IsCancellationRequested)
			{
				TimeCancellationTokenSource = new CancellationTokenSource();
				// The timer that DisposeTask released ticks again, if it had been started.
				if (_started)
				{
					_started = false;
					StartTimer();
				}
			}

			if (Interval == TimeSpan.Zero)
			{
				Interval = GetMinimumInterval();
			}
		}

		/// <summary>
		/// Subscribes the timer only once per instance, and again after DisposeTask released it; with
		/// no actions the delay is zero. It ticks on the main thread, where the pages start and stop
		/// it, so Interval only ever changes there.
		/// </summary>
		protected void StartTimer()
		{
			var delay = GetMinimumInterval();

			if (!_started)
			{
				_timerSubscription = Observable.Timer(delay, delay).ObserveOn(RxApp.MainThreadScheduler)
						  .Select(time => Unit.Default)
						  .InvokeCommand(this, x => x.IntervalCommand);
				_started = true;
			}
		}

		/// <summary>
		/// Smallest ActivationInterval among actions, e.g. 5 s and 30 s give 5 s; zero when the
		/// list is empty.
		/// </summary>
		private TimeSpan GetMinimumInterval()
		{
			if (TimedActions.Any())
				return TimedActions.Min(x => x.ActivationInterval);
			return TimeSpan.Zero;
		}

		public void StopTimer()
		{
			Interval = TimeSpan.Zero;
		}
	}
}
