/*
 * Builds dated bucket paths for dispatched trace files and starts completion handlers on the
 * thread pool. The class is partial, so the handlers it starts are declared in another part of it.
 */
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.Models;

namespace PoweredBy.Domain.Flamingo
{
    public partial class WindowUpdatesLogManager : IWindowUpdatesLogManager
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetLogger(nameof(WindowUpdatesLogManager));

        private readonly ICloudStorageFilesDispatcher _cloudStorageFilesDispatcher;
        
        private readonly IProjectRepository _projectRepository;
    

        #endregion Fields

        #region Constructors and Destructors

        public WindowUpdatesLogManager(IProjectRepository projectRepository, ICloudStorageFilesDispatcher cloudStorageFilesDispatcher)
        {
            // Fails fast on a missing dependency, so later members never check these fields for
            // null.
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _cloudStorageFilesDispatcher = cloudStorageFilesDispatcher ?? throw new ArgumentNullException(nameof(cloudStorageFilesDispatcher));
        }

        #endregion Constructors and Destructors

        #region Public Methods

        /// <summary>
        /// The result always ends with a separator and repeats the type name as both a folder and a
        /// subfolder. For example, domain "acme", a type named T and containsErrors true give
        /// acme\T\yyyyMMdd\TErrors\ on Windows. The date is the current UTC day.
        /// </summary>
        public string GetTraceFilesBucketPath(string domainName, DispatchFilesType dispatchFilesType, bool containsErrors = false)
        {
            // Get current date in UTC
            var dateKst = DateTime.UtcNow.ToString("yyyyMMdd");

            return $"{domainName}{Path.DirectorySeparatorChar}{dispatchFilesType}{Path.DirectorySeparatorChar}{dateKst}"
                   + $"{Path.DirectorySeparatorChar}{dispatchFilesType}{(containsErrors ? "Errors" : string.Empty)}{Path.DirectorySeparatorChar}";
        }

        #endregion Public Methods

        #region Private Methods


        private void OnInstallCompleted()
        {
            // The task is started but never awaited, so the caller returns at once and does not
            // see any exception from the handler.
            Task.Run(InternalOnInstallCompleted);
        }

        private void OnReportCleanupCompleted()
        {
            Task.Run(InternalOnReportCleanupCompleted);
        }

        private ProjectEntry GetProject()
        {
            // Takes the first project the repository returns, or null when there is none.
            return _projectRepository.GetAll().FirstOrDefault();
        }

        #endregion Private Methods
    }
}
