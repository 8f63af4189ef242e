using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Utilities;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA
{
	/// <summary>
	/// The installer's bootstrapper application. It builds the model from the saved settings and the
	/// command line, starts the main view model and its window, and hands the engine's events on:
	/// detect and plan to the view models, apply to the settings store and, when it ends, to
	/// EngineCompleted, which shows the finish view.
	/// </summary>
	public class CustomBootstrapperApplication : BootstrapperApplication
	{
		private SettingsManager _settingsManager;
		private EngineState _engineState;
		private IntPtr _windowHandle;
		private volatile bool _cancelled;

		public CustomBootstrapperApplication()
		{
			PlanComplete += OnPlanCompleted;
			Progress += OnProgressed;
			Error += OnFailed;
			ApplyComplete += OnApplyCompleted;
		}

		/// <summary>
		/// Raised after apply has ended and the settings were saved; its Status is the engine's
		/// result.
		/// </summary>
		public event EventHandler<ApplyCompleteEventArgs> EngineCompleted;

		public IEngine Engine => engine;

		public IBootstrapperCommand BootstrapperCommand => command;

		public IBundleInfo BundleInfo { get; private set; }

		public Model Model { get; private set; }

		public VersionManager VersionManager { get; private set; }

		internal HostFileHelper HostFileHelper { get; private set; }

		public Dispatcher Dispatcher { get; private set; }

		public Window MainWindow { get; private set; }

		protected override void Run()
		{
			Dispatcher = Dispatcher.CurrentDispatcher;
			BundleInfo = new BootstrapperApplicationData().Bundle;
			HostFileHelper = new HostFileHelper();

			_settingsManager = new SettingsManager();
			_engineState = new EngineState(this, _settingsManager);
			Model = _engineState.Load();
			Model.LogFile = Engine.GetVariableString("WixBundleLog");
			var settings = _settingsManager.Settings;
			if (settings.MasterInstalled || settings.SlaveInstalled || settings.WebInstalled)
			{
				// An installed product opens on maintenance: its features start as installed.
				_settingsManager.RestoreComponentsState(Model);
			}

			if (settings.IsUpgradeFromSqlToPostgres)
			{
				Model.UpgradeScenario = settings.MasterInstalled
					? UpgradeScenario.UpgradeFromSqlServerPrimaryMachine
					: UpgradeScenario.UpgradeFromSqlServerSecondaryMachine;
			}

			// Subscribes to the detect events, so it must exist before Detect.
			VersionManager = new VersionManager(Model);

			var viewModel = new WebApp.ViewModels.MainWindowViewModel(Model);
			MainWindow = new MainWindow(viewModel);
			_windowHandle = new WindowInteropHelper(MainWindow).EnsureHandle();
			MainWindow.Show();

			Engine.Detect();
			Dispatcher.Run();

			Engine.Quit(Model.FinalResult);
		}

		/// <summary>
		/// Stops the running apply at its next progress report.
		/// </summary>
		public void Cancel()
		{
			_cancelled = true;
			Engine.LogMessage("Cancel requested by the user.");
		}

		/// <summary>
		/// Ends the UI loop; Run then tells the engine the exit code.
		/// </summary>
		public void Quit(int exitCode)
		{
			Model.FinalResult = exitCode;
			Dispatcher.InvokeShutdown();
		}

		/// <summary>
		/// Saves the connection strings before the install is planned, so that a new local server is
		/// set up with them.
		/// </summary>
		public void RegisterDB()
		{
			_settingsManager.RegisterDB(Model);
		}

		private void OnPlanCompleted(object sender, PlanCompleteEventArgs e)
		{
			if (e.Status < 0 || _cancelled)
			{
				Model.FinalResult = e.Status < 0 ? e.Status : -1;
				EngineCompleted?.Invoke(this, new ApplyCompleteEventArgs(Model.FinalResult));
				return;
			}

			try
			{
				if (Model.InstallationMode == InstallationMode.Install)
				{
					PortChecker.CheckPortsAreFree(Model.PrimaryServicePort, Model.SecondaryServicePort, Model.LogServicePort, Model.ServiceControllerPort);
				}

				_settingsManager.PrepareSettings(Model);
				_settingsManager.SetPasswordHash(Model);
				// The packages read the model through the engine's variables.
				_engineState.Set(Model);
			}
			catch (Exception ex)
			{
				Engine.LogMessage($"Unable to start applying: {ex.Message}", LogLevel.Error);
				Model.ErrorMessage = ex.Message;
				Model.FinalResult = -1;
				EngineCompleted?.Invoke(this, new ApplyCompleteEventArgs(Model.FinalResult));
				return;
			}

			Engine.LogMessage($"Applying {Model.PlannedAction} ({Model.InstallationMode}): {Model}");
			Model.BurnInstallationState = BurnInstallationState.Applying;
			Engine.Apply(_windowHandle);
		}

		private void OnProgressed(object sender, ProgressEventArgs e)
		{
			e.Cancel = _cancelled;
		}

		private void OnFailed(object sender, WixToolset.BootstrapperApplicationApi.ErrorEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.PackageId))
			{
				Model.FailedPackage = e.PackageId;
			}
		}

		private void OnApplyCompleted(object sender, ApplyCompleteEventArgs e)
		{
			Model.FinalResult = e.Status;
			if (e.Status >= 0)
			{
				try
				{
					SaveInstallation();
				}
				catch (Exception ex)
				{
					Engine.LogMessage($"Unable to save the installation's settings: {ex}", LogLevel.Error);
				}
			}
			else
			{
				CollectLogReport();
			}

			EngineCompleted?.Invoke(this, e);
		}

		/// <summary>
		/// After a failure, zips the recent logs beside the bundle log (with the installation's
		/// registry values, passwords masked) for support.
		/// </summary>
		private void CollectLogReport()
		{
			try
			{
				var report = new LogReport(Path.GetDirectoryName(Model.LogFile));
				report.DumpRegistry("Registry");
				report.GenerateReport();
				Engine.LogMessage($"Log report: {report.ReportPath}");
			}
			catch (Exception ex)
			{
				Engine.LogMessage($"Unable to collect the log report: {ex.Message}", LogLevel.Error);
			}
		}

		/// <summary>
		/// Records what is installed now, where the next run of the installer reads it.
		/// </summary>
		private void SaveInstallation()
		{
			if (Model.PlannedAction == LaunchAction.Uninstall)
			{
				_settingsManager.Unregister();
				FileCleaner.CleanFiles();
				return;
			}

			_settingsManager.Register(Model);
			if (Model.InstallMaster)
			{
				InstanceIdHelper.WriteInstanceId();
			}

			if (Model.InstallWebApp)
			{
				HostFileHelper.RegisterThisMachine();
			}
		}
	}
}
