/*
 * Drives the system-requirements step of the wizard. The constructor pairs the detected system
 * info with the requirements for either a master or a slave install, chosen by
 * Model.InstallMaster. Next runs under the shared _syncRoot lock: it may call RegisterDB, then
 * asks InstallerStepHelper for a PostgreSQL upgrade recommendation and either routes to the
 * upgrade view or plans the install directly. Back returns to the features view.
 */
using System.Windows.Input;
using WixToolset.BootstrapperApplicationApi;
using PoweredBy.BA.Helpers;
using PoweredBy.BA.Utilities;

namespace PoweredBy.BA.Shared.ViewModels
{
    public class SystemRequirementsViewModel : ViewModelBase<MainWindowViewModelBase>
    {
        private ICommand _nextCommand;
        private ICommand _backCommand;
        private SystemInfoModel _systemInfo;
        private SystemInfo _requiredInfo;

        public SystemRequirementsViewModel(MainWindowViewModelBase mainViewModel)
            : base(mainViewModel)
        {
            SystemInfo = mainViewModel.SystemInfo;
            // Chosen once at construction, so a later change to InstallMaster is not reflected
            // until a new view model is built.
            RequiredInfo = mainViewModel.Model.InstallMaster
                ? mainViewModel.RequiredInfoMaster
                : mainViewModel.RequiredInfoSlave;
        }

        public SystemInfoModel SystemInfo { get => _systemInfo; set { _systemInfo = value; OnPropertyChanged(nameof(SystemInfo)); } }
        public SystemInfo RequiredInfo { get => _requiredInfo; set { _requiredInfo = value; OnPropertyChanged(nameof(RequiredInfo)); } }

        public ICommand NextCommand
        {
            get
            {
                // Built on first read and cached, so every binding gets the same command instance;
                // its can-execute predicate always returns true.
                if (_nextCommand == null)
                {
                    _nextCommand = new RelayCommand(param =>
                    {
                        lock (_syncRoot)
                        {
                            // RegisterDB runs only for a master install that is not reusing an
                            // existing SQL server and has a non-blank connection string; a slave
                            // install, for example, skips it.
                            if (Model.InstallMaster && !Model.UseExistingSql && !string.IsNullOrWhiteSpace(Model.SqlConnectionString))
                            {
                                Model.Bootstrapper.RegisterDB();
                            }

                            var upgradeRecommendation = InstallerStepHelper.GetPostgreUpgradeRecommendation(Model.InstallMaster, Model.SqlConnectionString);

                            if (upgradeRecommendation != null)
                            {
                                // The callback rebuilds this step so that Back on the upgrade
                                // screen returns here. The false argument selects non-maintenance
                                // mode, so the upgrade screen's Next plans the install without
                                // changing UseExistingSql.
                                MainWindowViewModel.CurrentView = MainWindowViewModel.GetUpgradePostgreView(() => MainWindowViewModel.GetSystemRequirementsView(), upgradeRecommendation, false);
                            }
                            else
                            {
                                Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                            }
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
                        MainWindowViewModel.CurrentView = MainWindowViewModel.GetFeaturesView();
                    }, param => true);
                }
                return _backCommand;
            }
        }
    }
}
