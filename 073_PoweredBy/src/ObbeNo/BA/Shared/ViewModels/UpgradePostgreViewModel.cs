/*
 * Shows a PostgreSQL upgrade advisory that does not block the flow, then continues the install or
 * maintenance path. The recommendation supplies the installed and recommended versions for the two
 * messages, and generic wording is used when it is null. Next plans LaunchAction.Install under the
 * shared _syncRoot lock, and in maintenance mode it first sets UseExistingSql. Back goes to the
 * maintenance view in maintenance mode. Otherwise it goes to the caller-supplied previous view, or
 * to the features view if none was given.
 */
using System;
using System.Windows;
using System.Windows.Input;
using PoweredBy.BA.Helpers;
using WixToolset.BootstrapperApplicationApi;

namespace PoweredBy.BA.Shared.ViewModels
{
    public class UpgradePostgreViewModel : ViewModelBase<MainWindowViewModelBase>
    {
        private ICommand _nextCommand;
        private ICommand _backCommand;
        private readonly bool _isMaintenanceMode;
        private readonly Func<FrameworkElement> _getPreviousViewFunc;
        private readonly PostgreUpgradeRecommendation _recommendation;

        public UpgradePostgreViewModel(MainWindowViewModelBase mainViewModel, Func<FrameworkElement> getPreviousViewFunc, PostgreUpgradeRecommendation recommendation, bool isMaintenanceMode = false) : base(mainViewModel)
        {
            _getPreviousViewFunc = getPreviousViewFunc;
            _recommendation = recommendation;
            _isMaintenanceMode = isMaintenanceMode;
        }

        /// <summary>
        /// The button label follows the mode: maintenance mode reads "Update" and the normal
        /// install path reads "Install".
        /// </summary>
        public string NextButtonText => _isMaintenanceMode ? "Update" : "Install";

        public string DetectedVersionMessage 
        {
            get
            {
                if (_recommendation != null)
                {
                    return $"The installer has detected your PostgreSQL version ({_recommendation.InstalledVersion}) is older than {_recommendation.RecommendedVersion}.";
                }
                return "The installer has detected your PostgreSQL version is out of date.";
            }
        }

        public string RecommendationMessage
        {
            get
            {
                // A null recommendation falls back to "the latest available version", so this
                // message does not need version data to be present.
                var versionString = _recommendation != null ? _recommendation.RecommendedVersion.ToString() : "the latest available version";
                return $"While not required to proceed, we strongly recommend manually upgrading to version {versionString} to ensure optimal performance, security, and future compatibility.";
            }
        }

        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand(param =>
                    {
                        lock (_syncRoot)
                        {
                            if (_isMaintenanceMode)
                            {
                                // In maintenance mode the existing SQL server is kept, so the plan
                                // is made with UseExistingSql set to true.
                                Model.UseExistingSql = true;
                            }
                            Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                        }
                    }, param => true);
                }
                return _nextCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                {
                    _backCommand = new RelayCommand(param =>
                    {
                        if (_isMaintenanceMode)
                        {
                            MainWindowViewModel.CurrentView = MainWindowViewModel.GetMaintenanceView();
                        }
                        else
                        {
                            // The previous view comes from calling the callback at the moment Back
                            // is pressed, not from a stored view. A null callback falls back to
                            // the features view.
                            MainWindowViewModel.CurrentView = _getPreviousViewFunc != null ? _getPreviousViewFunc() : MainWindowViewModel.GetFeaturesView();
                        }
                    }, param => true);
                }
                return _backCommand;
            }
        }
    }
}
