/*
 * Serves as the base for page view models. It resolves shared services from the Splat locator,
 * wires a share command, and drives page loading through the RunLoad flag. When RunLoad is set to
 * true, usually by the refresh command, the WhenAnyValue pipeline invokes LoadPageCommand. That
 * command runs the subclass's LoadPageCommandHook and then clears RunLoad, ShowLoading and
 * IsRefreshing. The constructor sets the flags before wiring the loader, so no load starts while
 * the object is still being built.
 */
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using MvvmHelpers;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Velledex.DeltaVMobile.ViewModels
{
	public abstract class BaseAppViewModel : ReactiveObject, IActivatableViewModel
	{
		/// <summary>
		/// Subclasses do their page loading here; LoadPageCommand calls it each time RunLoad
		/// changes to true.
		/// </summary>
		public abstract Task LoadPageCommandHook();

		public ViewModelActivator Activator { get; } = new ViewModelActivator();

		protected BaseAppViewModel()
		{
			Config = Locator.Current.GetService<Config>();
			ShareViewHelper = Locator.Current.GetService<ShareViewHelper>();
			ShareView = Locator.Current.GetService<ICustomShareView>();

			// A null canExecute leaves sharing always enabled, and the handler runs on the task
			// pool scheduler.
			ShareCommand = ReactiveCommand.CreateFromTask(ShareCommandHandler, null, RxApp.TaskpoolScheduler);

			ShowLoading = true;
			// RunLoad must be false before SetupAsyncListLoader subscribes, because WhenAnyValue
			// emits the current value at once and a true here would start a load inside the base
			// constructor.
			RunLoad = false;
			IsRefreshing = false;

			SetupManualRefresh();
			SetupAsyncListLoader();
		}

		

		protected void ReactiveCommandExceptionHandler(Exception exception, string reactiveCommandName)
		{
			// The command name is passed both as the report context and in the message.
			exception.Report<BaseAppViewModel>(reactiveCommandName, "catching exception in " + reactiveCommandName);
		}

		public void SetupManualRefresh()
		{
			// This plain command only flips flags; the actual load runs through LoadPageCommand.
			RefreshCommand = new Xamarin.Forms.Command(RefreshCommandHandler);
		}

		void SetupAsyncListLoader()
		{
			LoadPageCommand = ReactiveCommand.CreateFromTask(LoadPageCommandHandler);

			LoadPageCommand.ThrownExceptions.Subscribe(exception =>
			{
				ReactiveCommandExceptionHandler(exception, nameof(LoadPageCommand));
			});

			// Only transitions to true pass the filter, so the handler's reset to false triggers
			// nothing; setting true while it is already true raises no change, so a refresh during
			// a running load queues no second one.
			this.WhenAnyValue(x => x.RunLoad)
				.Where(x => x)
				.Select(x => Unit.Default)
				.InvokeCommand(LoadPageCommand);
		}

		/// <summary>
		/// The flags are reset when the hook ends, also when it throws, so a later refresh sets
		/// RunLoad to true again and re-triggers it.
		/// </summary>
		public async Task LoadPageCommandHandler()
		{
			try
			{
				await LoadPageCommandHook();
			}
			finally
			{
				RunLoad = false;
				ShowLoading = false;
				IsRefreshing = false;
			}
		}


		int _id;
		public int Id
		{
			get { return _id; }
			set { this.RaiseAndSetIfChanged(ref _id, value); }
		}


		bool _showConnectionError;
		public bool ShowConnectionError
		{
			get { return _showConnectionError; }
			set { this.RaiseAndSetIfChanged(ref _showConnectionError, value); }
		}

		public Config Config { get; set; }
		public IReactiveCommand ShareCommand { get; set; }
		public ShareViewHelper ShareViewHelper { get; set; }
		public ICustomShareView ShareView { get; set; }

		public void RefreshCommandHandler()
		{
			// IsRefreshing is set first, then RunLoad, whose change starts the load pipeline.
			IsRefreshing = true;
			RunLoad = true;
		}

		private async Task ShareCommandHandler()
		{
			var url = ShareViewHelper.GetShareViewUrl(this);
			await ShareView.ShowShareDialog(url);
		}

		public ICommand RefreshCommand { get; set; }
		public ReactiveCommand<Unit, Unit> LoadPageCommand { get; set; }

		/// <summary>
		/// With Version 3, both IsRelease2 and IsRelease3 are true; with Version 2, only IsRelease2
		/// is.
		/// </summary>
		public bool IsRelease2 =>  Config.Version >= 2;
		 
		public bool IsRelease3 => Config.Version >= 3;

		bool _isRefreshing;
		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set { this.RaiseAndSetIfChanged(ref _isRefreshing, value); }
		}

		bool _runLoad;
		public bool RunLoad
		{
			get { return _runLoad; }
			set { this.RaiseAndSetIfChanged(ref _runLoad, value); }
		}

		bool _showLoading;
		public bool ShowLoading
		{
			get { return _showLoading; }
			set { this.RaiseAndSetIfChanged(ref _showLoading, value); }
		}
	}
}
