using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Shared.ViewModels;

/// <summary>
/// Progress screen, shown once the plan is complete: it follows the engine's apply progress until
/// the engine completes. Cancel goes through the main window's quit confirmation.
/// </summary>
public class ProgressViewModel : ViewModelBase<MainWindowViewModelBase>
{
	private int _progress;
	private string _message = string.Empty;

	public ProgressViewModel(MainWindowViewModelBase mainViewModel) : base(mainViewModel)
	{
		Bootstrapper.Progress += OnProgress;
		Bootstrapper.EngineCompleted += OnEngineCompleted;
	}

	public string Title => Model.InstallationMode switch
	{
		InstallationMode.Uninstall => "Uninstalling",
		InstallationMode.Repair => "Repairing",
		InstallationMode.Update => "Updating",
		_ => "Installing",
	};

	/// <summary>
	/// Overall progress of the apply, 0 to 100.
	/// </summary>
	public int Progress
	{
		get => _progress;
		private set
		{
			_progress = value;
			OnPropertyChanged(nameof(Progress));
		}
	}

	/// <summary>
	/// The package being applied.
	/// </summary>
	public string Message
	{
		get => _message;
		private set
		{
			_message = value;
			OnPropertyChanged(nameof(Message));
		}
	}

	private void OnProgress(object sender, ProgressEventArgs e)
	{
		Progress = e.OverallPercentage;
		Message = e.PackageId;
	}

	private void OnEngineCompleted(object sender, ApplyCompleteEventArgs e)
	{
		Bootstrapper.Progress -= OnProgress;
		Bootstrapper.EngineCompleted -= OnEngineCompleted;
		Progress = 100;
	}
}
