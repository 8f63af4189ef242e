/*
 * Backs the license page. It loads the EULA file that sits next to the running assembly, and
 * enables Next only once the license is accepted, moving on to the features view. Two other
 * commands open a versioned download link and a help article in the default browser.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using PoweredBy.BA.Enums;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Interfaces;
using PoweredBy.BA.Shared.Models;
using PoweredBy.BA.Utilities;
using PoweredBy.BA.Properties;

namespace PoweredBy.BA.Shared.ViewModels;

public class InstallViewModel : ViewModelBase<MainWindowViewModelBase>
{
    private ICommand _nextCommand;
    private ICommand _downloadCommand;
    private ICommand _grpcCommand;
    private bool _licenseAccepted;
    /// <summary>
    /// The help article opened by GrpcCommand.
    /// </summary>
    private string _grpcLink = "https://support.melvevia.example/hc/en-us/articles/10569196231324";

    public InstallViewModel(MainWindowViewModelBase mainViewModel) : base(mainViewModel)
    {
        InitializeEvents();
    }

    public string LicenseFile { get; set; }

    public string Title { get; set; }
    /// <summary>
    /// The download URL is built from the running assembly version, for example
    /// ZenroVo-1.2.3.4.exe.
    /// </summary>
    public string DownloadUrl => string.Format("https://storage.googleapis.com/zenrovo/ZenroVo-{0}.exe", Version);
    /// <summary>
    /// The full four-part assembly version, used to build DownloadUrl.
    /// </summary>
    public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    public bool X64 => Model.X64;

    public bool LicenseAccepted
    {
        get => _licenseAccepted;

        set
        {
            _licenseAccepted = value;
            OnPropertyChanged(nameof(LicenseAccepted));
        }
    }

    public ICommand NextCommand
    {
        get
        {
            // Next can run only while LicenseAccepted is true, and it then switches the main
            // window to the features view.
            return _nextCommand ??= new RelayCommand(
                param => { MainWindowViewModel.CurrentView = MainWindowViewModel.GetFeaturesView(); },
                _ => LicenseAccepted
            );
        }
    }

    public ICommand DownloadCommand
    {
        get
        {
            return _downloadCommand ??= new RelayCommand(
                param => Process.Start(new ProcessStartInfo(DownloadUrl) { UseShellExecute = true }),
                _ => true
            );
        }
    }

    public ICommand GrpcCommand
    {
        get
        {
            return _grpcCommand ?? new RelayCommand(
                param => Process.Start(new ProcessStartInfo(_grpcLink) { UseShellExecute = true }),
                _ => true
            );
        }
    }

    private void InitializeEvents()
    {
        Title = Resources.strInstallLicenseTerms;

        // Sets the EULA path to EULA.rtf in the running assembly's directory.
        LicenseFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EULA.rtf");
    }
}
