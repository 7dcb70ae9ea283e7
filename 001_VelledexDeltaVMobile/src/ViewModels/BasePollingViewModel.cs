/*
 * Adds one polling action to the inherited timed actions. On each timer tick,
 * PollForDataAndUpdateUi fetches data through the subclass's GetResourcesFromApi and passes any
 * non-null result to UpdateUiAfterPolling. DisposeTask turns off UI updates before the base class
 * cancels the token, and KickStartTimer turns them back on once a cancelled token is replaced. The
 * connection error banner takes precedence over the abnormal data banner.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using Splat;

namespace Velledex.DeltaVMobile.ViewModels
{
	public abstract class BasePollingViewModel : BaseTimedViewModel
	{
		/// <summary>
		/// This field is static, so it is read from Config once, when the type is first used, and
		/// shared by every instance; for example, a setting of 30 gives a 30 second interval.
		/// </summary>
		private static TimeSpan interval = TimeSpan.FromSeconds(Locator.Current.GetService<Config>().PollingIntervalInSeconds);

		private bool _showAbnormalDataBanner;
		private string _abnormalDataModuleName;

		protected BasePollingViewModel()
		{
			TimedActions.Add(new TimeSpanAction(false, interval, PollForDataAndUpdateUi));
		}

		private bool _PollUpdateUiEnabled = true;


		public void ToggleConnectionErrorBanner(bool isShown)
		{
			// Showing the connection error also clears the abnormal data flag, so that banner
			// stays hidden after the error goes away until it is set again.
			ShowConnectionError = isShown;
			if (isShown)
				ShowAbnormalDataBanner = false;
		}

		protected abstract void CheckDataQuality(ApiData data);

		protected abstract void UpdateUiAfterPolling(ApiData data);

		protected abstract Task<ApiData> GetResourcesFromApi();

		private async Task PollForDataAndUpdateUi()
		{
			if (PollUpdateUiEnabled)
			{
				// Once DisposeTask cancels the token, pending polls stop before calling the API, until
				// KickStartTimer starts them again.
				if (TimeCancellationTokenSource.Token.IsCancellationRequested)
				{
					return;
				}
				// A null result means the request was cancelled, and the screen is left untouched.
				var resourcesFromApi = await GetResourcesFromApiBase();
				if (resourcesFromApi != null)
				{
					UpdateUiAfterPolling(resourcesFromApi);
				}
			}
		}

		private async Task<ApiData> GetResourcesFromApiBase()
		{
			try
			{
				ApiData apiData = await GetResourcesFromApi();
				// If the token was cancelled while the request was in flight, the result is
				// discarded, so a page that has been left is not updated.
				TimeCancellationTokenSource.Token.ThrowIfCancellationRequested();
				return apiData;
			}
			catch (OperationCanceledException)
			{
			}
			// A cancellation from this check, or an OperationCanceledException thrown by
			// GetResourcesFromApi, ends here as null.
			return null;
		}

		public bool ShowAbnormalDataBanner
		{
			get
			{
				// While the connection error is shown, the getter reports false regardless of the
				// stored flag.
				if (ShowConnectionError)
					return false;
				else
					return _showAbnormalDataBanner;
			}
			set { this.RaiseAndSetIfChanged(ref _showAbnormalDataBanner, value); }
		}

		public string AbnormalDataModuleName
		{
			get { return _abnormalDataModuleName; }
			set { this.RaiseAndSetIfChanged(ref _abnormalDataModuleName, value); }
		}

		public bool PollUpdateUiEnabled
		{
			get { return _PollUpdateUiEnabled; }
			set { this.RaiseAndSetIfChanged(ref _PollUpdateUiEnabled, value); }
		}

		public override void DisposeTask()
		{
			// Updates are switched off before the base class cancels the token and releases the
			// timer.
			PollUpdateUiEnabled = false;
			base.DisposeTask();
		}

		/// <summary>
		/// After DisposeTask, as when its page appears again, polls update the screen again.
		/// </summary>
		public override void KickStartTimer()
		{
			if (TimeCancellationTokenSource.IsCancellationRequested)
			{
				PollUpdateUiEnabled = true;
			}

			base.KickStartTimer();
		}
	}
}
