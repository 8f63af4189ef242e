/*
 * Decides which view the main window shows during a bootstrapper run. The constructor subscribes
 * to the bootstrapper's detect, plan, error and apply-complete events. Each handler swaps
 * CurrentView on the bootstrapper dispatcher: detect picks the help, maintenance or install view;
 * plan shows progress; apply completion marks the model Applied and shows the finish view; an
 * error shows the finish view only while the install state is still zero. Step view models receive
 * this instance and reach the shared Model and commands through it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using mireza.Common;
using PoweredBy.BA.Core.Validators;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Shared.ViewModels;
using PoweredBy.BA.Shared.Views;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA
{
	public abstract class MainWindowViewModelBase : NotifyPropertyChanged
	{
		public string KbUrl
		{
			get { return "https://www.northwind-systems.example/news/product-launch"; }
		}
		public abstract FrameworkElement GetFeaturesView();
		/// <summary>
		/// A new command is built on every get, unlike the cached Close and Minimize commands.
		/// Shell execute hands KbUrl to the system's default handler.
		/// </summary>
		public ICommand DownloadCommand
		{
			get
			{
				return new RelayCommand(
					param =>
					{
						var processStartInfo = new ProcessStartInfo(KbUrl);
						processStartInfo.UseShellExecute = true;
						Process.Start(processStartInfo);
					},
					param => true);
			}
		}

		/// <summary>
		/// Serialises the bodies of the close and minimize commands.
		/// </summary>
		private readonly object _syncRoot = new object();
		private FrameworkElement _currentView;
		private readonly Model _model;
		private ICommand _closeCommand;
		private ICommand _minimizeCommand;

		protected MainWindowViewModelBase(Model model)
		{
			_model = model;
			// The master requirement doubles the slave values for free space, memory and cores;
			// CPU is 2 for both.
			RequiredInfoMaster = new SystemInfo()
			{
				CPU = 2,
				FreeSpace = 200,
				Memory = 16,
				NumberOfCores = 8
			};

			RequiredInfoSlave = new SystemInfo()
			{
				CPU = 2,
				FreeSpace = 100,
				Memory = 8,
				NumberOfCores = 4,
			};
			// Runs last so the handlers only attach once _model is set; Bootstrapper reads through
			// _model.
			InitializeEvents();
		}

		public Model Model
		{
			get { return _model; }
		}

		public CustomBootstrapperApplication Bootstrapper
		{
			get { return _model.Bootstrapper; }
		}

		public FrameworkElement CurrentView
		{
			get { return _currentView; }
			set
			{
				// Raises the change notification on every set, even when the value is unchanged.
				_currentView = value;
				OnPropertyChanged("CurrentView");
			}
		}

		public string LogoPath
		{
			// Resolves to logo.png in the folder of the executing assembly.
			get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logo.png"); }
		}

		public string ProductName
		{
			get
			{
				return VersionHelper.GetZenroVoVersionName();
			}
		}

		public string Version
		{
			// For example, Model.Version "1.2.3" with X64 true gives "1.2.3 (x64)".
			get { return this.Model.Version + " " + (this.Model.X64 ? "(x64)" : "(x86)"); }
		}

		
		public SystemInfoModel SystemInfo { get; set; }

		public SystemInfo RequiredInfoMaster { get; set; }
		public SystemInfo RequiredInfoSlave { get; set; }

		public ICommand CloseCommand
		{
			get
			{
				if (_closeCommand == null)
				{
					// Created on first access and reused afterwards.
					_closeCommand = new RelayCommand(
						param =>
						{
							lock (_syncRoot)
							{
								if (MessageBox.Show("Are you sure you want to quit?", "Close", MessageBoxButton.YesNo) ==
								    MessageBoxResult.Yes)
								{
									// Cancellation happens only when the user answers Yes.
									Cancel();
								}
							}
						},
						param => true);
				}

				return _closeCommand;
			}
		}
		public ICommand MinimizeCommand
		{
			get
			{
				if (_minimizeCommand == null)
				{
					_minimizeCommand = new RelayCommand(
						param =>
						{
							lock (_syncRoot)
							{
								// Requires CurrentView to be set and hosted in a window, because
								// the window is looked up from it.
								Window window = Window.GetWindow(CurrentView);
								window.WindowState = WindowState.Minimized;
							}
						},
						param => true);
				}

				return _minimizeCommand;
			}
		}

		protected FrameworkElement GetFirstView()
		{
			// A Help launch action takes precedence over maintenance mode; any other case gets the
			// install view.
			if (this.Model.Bootstrapper.BootstrapperCommand.Action == LaunchAction.Help)
			{
				return new HelpView();
			}

			if (this.Model.Bootstrapper.VersionManager.IsMaintenanceMode)
			{
				return new MaintenanceView(new MaintenanceViewModel(this));
			}

			return new InstallView(new InstallViewModel(this));
		}

		public FrameworkElement GetSystemRequirementsView()
		{
			var vm = new SystemRequirementsViewModel(this);
			return new SystemRequirementsView(vm);
		}
        
		public FrameworkElement GetUpgradePostgreView(Func<FrameworkElement> getPreviousViewFunc, PostgreUpgradeRecommendation recommendation, bool isMaintenanceMode = false)
		{
			var vm = new UpgradePostgreViewModel(this, getPreviousViewFunc, recommendation, isMaintenanceMode);
			return new UpgradePostgreView(vm);
		}

		public FrameworkElement GetPostgreUpdateView()
		{
			var vm = new PostgresUpdateViewModel(this);
			return new PostgresUpdateView(vm);
		}
        
		public FrameworkElement GetPostgreConnectionDetailsView()
		{
			var vm = new PostgreConnectionDetailsViewModel(this);
			return new PostgreConnectionDetailsView(vm);
		}

		public FrameworkElement GetMaintenanceView()
		{
			var vm = new MaintenanceViewModel(this);
			return new MaintenanceView(vm);
		}
		protected FrameworkElement GetProgressView()
		{
			var vm = new ProgressViewModel(this);
			return new ProgressView(vm);
		}


		protected FrameworkElement GetFinishView()
		{
			var vm = new FinishViewModel(this);
			return new FinishView(vm);
		}

		protected void ShowView(FrameworkElement view)
		{
			// BeginInvoke queues the assignment onto the dispatcher thread, so callers on other
			// threads can use this without blocking.
			this.Model.Bootstrapper.Dispatcher.BeginInvoke((Action) (() => { CurrentView = view; }));
		}

		private void InitializeEvents()
		{

			Bootstrapper.PlanComplete += PlanComplete;
			Bootstrapper.DetectComplete += DetectComplete;
			Bootstrapper.Error += ShowError;
			Bootstrapper.EngineCompleted += ShowFinishView;
		}
		
		private void Cancel()
		{
			Bootstrapper.Cancel();

			// The mode is recorded before the Quit decision, so other code can see that the user
			// cancelled.
			Model.InstallationMode = InstallationMode.Cancel;

			// While the state is Applying, no Quit is queued here.
			if (this.Model.BurnInstallationState != BurnInstallationState.Applying)
			{
				this.Model.Bootstrapper.Dispatcher.BeginInvoke((Action) (() =>
				{
					Bootstrapper.Quit(0);
				}));
			}
		}

		private void DetectComplete(object sender, DetectCompleteEventArgs e)
		{
			this.Model.Bootstrapper.Dispatcher.BeginInvoke((Action) (() =>
			{
				var view = GetFirstView();
				CurrentView = view;
			}));
		}
		private void PlanComplete(object sender, PlanCompleteEventArgs e)
		{
			this.Model.Bootstrapper.Dispatcher.BeginInvoke((Action) (() => { CurrentView = GetProgressView(); }));
		}

		private void ShowFinishView(object sender, ApplyCompleteEventArgs e)
		{
			this.Model.BurnInstallationState = BurnInstallationState.Applied;
			// Invoke is synchronous, unlike the other handlers, so this handler returns only after
			// the finish view is set. The Applied state is written first.
			Bootstrapper.Dispatcher.Invoke(new Action(() => { CurrentView = GetFinishView(); }));
		}

		private void ShowError(object sender, WixToolset.BootstrapperApplicationApi.ErrorEventArgs e)
		{
			// The message is stored on the model whatever the current install state.
			this.Model.ErrorMessage = e.ErrorMessage;
			Bootstrapper.Dispatcher.BeginInvoke((Action) (() =>
			{
				// Compares against the enum's zero value; once ShowFinishView has set Applied, an
				// error no longer switches the view.
				if (this.Model.BurnInstallationState == 0)
				{
					CurrentView = GetFinishView();
				}
			}));
		}
	}
}
