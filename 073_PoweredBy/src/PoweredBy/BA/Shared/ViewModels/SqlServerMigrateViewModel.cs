/*
 * Drives the page where the user chooses whether to migrate an existing SQL Server before
 * installing. The constructor resets the model's migrate flag to false. Next marks the choice as
 * made and plans an install through the bootstrapper's version manager. When migration is chosen,
 * Next first opens a test connection and, if that fails, stays on the page with a warning. Back
 * shows the view from the supplied callback, or the features view when no callback was given.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using PoweredBy.BA.Helpers;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace PoweredBy.BA.Shared.ViewModels
{
    public class SqlServerMigrateViewModel : ViewModelBase<MainWindowViewModelBase>
    {
        private ICommand _nextCommand;
        private ICommand _backCommand;

        /// <summary>
        /// Optional; when null, BackCommand falls back to the main window's features view.
        /// </summary>
        private readonly Func<FrameworkElement> _getPreviousViewFunc;

        public SqlServerMigrateViewModel(MainWindowViewModelBase mainViewModel, Func<FrameworkElement> getPreviousViewFunc)
            : base(mainViewModel)
        {
            _getPreviousViewFunc = getPreviousViewFunc;
            Model.MigrateSqlServer = false; //Default to no migration.
        }

        public ICommand NextCommand
        {
            get => _nextCommand ?? (_nextCommand = new RelayCommand(param =>
            {
                // Set before the connection test, so the choice counts as made even when the test
                // fails and the command returns early.
                Model.MigrateSqlServerChoiceCompleted = true;

                if (Model.MigrateSqlServer)
                {
                    if (SqlServerConnectionIsValid())
                    {
                        // Planning is serialized on the inherited _syncRoot in both branches.
                        lock (_syncRoot)
                            Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                    }
                    else
                    {
                        MessageBox.Show("Failed to connect to SQL Server. Please double-check your SQL server information.", "Warning", MessageBoxButton.OK);
                        // No plan is made on failure, so the user can correct the details and
                        // press Next again.
                        return;
                    }
                }
                else
                {
                    lock (_syncRoot)
                        Model.Bootstrapper.VersionManager.PlanAction(LaunchAction.Install);
                }
            }, param => true));
        }

        public ICommand BackCommand
        {
            get => _backCommand ?? (_backCommand = new RelayCommand(param =>
                {
                    MainWindowViewModel.CurrentView = _getPreviousViewFunc != null
                        ? _getPreviousViewFunc()
                        : MainWindowViewModel.GetFeaturesView();
                }, param => true));
        }

        /// <summary>
        /// Reports only whether a connection could be opened: any exception, including one from a
        /// malformed connection string or an unreachable server, yields false. A non-empty full
        /// connection string in the model takes precedence over the separate server, user, password
        /// and database fields.
        /// </summary>
        private bool SqlServerConnectionIsValid()
        {
            try
            {
                string sqlConnectionString = string.Empty;

                if (!string.IsNullOrEmpty(Model.MigrateSqlServerConnectionString))
                    sqlConnectionString = Model.MigrateSqlServerConnectionString;
                else
                {
                    var scb = new SqlConnectionStringBuilder
                    {
                        DataSource = Model.MigrateSqlServerName,
                        UserID = Model.MigrateSqlServerUserName,
                        Password = Model.MigrateSqlServerPassword,
                        InitialCatalog = Model.MigrateSqlServerDatabaseName
                    };

                    sqlConnectionString = scb.ConnectionString;
                }

                using (var connection = new SqlConnection(sqlConnectionString))
                {
                    // The connection is opened only as a test and is disposed as soon as the
                    // method returns.
                    connection.Open();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
