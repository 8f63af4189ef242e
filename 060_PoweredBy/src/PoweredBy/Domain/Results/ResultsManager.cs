/*
 * Builds zip streams of report folders and deletes report folders under a per-customer,
 * per-application "Results" directory. Each method finds that directory by joining the project
 * root from the injected storage location manager with RESULTS_DIRECTORY_NAME. It then picks one
 * subfolder: the newest by creation time, or the first one created strictly inside a date range.
 * Only the top-level files of that subfolder go into the zip. A missing folder or an empty
 * selection gives a result with Success false and no stream, while cleanup catches any exception
 * and returns its text in the status.
 */
using System.IO;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common;

namespace PoweredBy.Domain.Results
{
    public class ResultsManager : IResultsManager
    {
        /// <summary>
        /// Subfolder name joined to the project root; every method looks only under this path.
        /// </summary>
        public const string RESULTS_DIRECTORY_NAME = "Results";

        private readonly IStorageLocationManager storageLocationManager;

        public ResultsManager(IStorageLocationManager locationManager)
        {
            // Rejecting null here means later calls never dereference a missing location manager.
            if (locationManager == null) throw new System.ArgumentNullException(nameof(locationManager));

            storageLocationManager = locationManager;
        }

        /// <summary>
        /// Get a stream of the latest results folder as a zip file.
        /// </summary>
        public ActionResult<Stream> GetCompressedLatestReports(Configuration configuration, Guid customerId, string applicationName)
        {
            // Starts as success and is flipped only in the no-files branch, so Value is set
            // exactly when Success stays true.
            var result = new ActionResult<Stream>() { Status = new Status() { Success = true } };
            var files = new List<FileInfo>();

            var resFolder = System.IO.Path.Combine(storageLocationManager.GetProjectRootFolder(customerId, applicationName), RESULTS_DIRECTORY_NAME);

            files = new List<FileInfo>();
            var zipName = Guid.NewGuid().ToString();

            if (Directory.Exists(resFolder))
            {
                DirectoryInfo di = new DirectoryInfo(resFolder);

                // Sorting ascending by CreationTime and taking the last gives the newest
                // subfolder, and null when Results has no subfolders.
                var lastDir = di.GetDirectories().ToList().OrderBy(d => d.CreationTime).LastOrDefault();
                if (lastDir != null && lastDir.Exists)
                {
                    // GetFiles with no search option lists only the files directly in that
                    // subfolder, not those in nested folders.
                    files = lastDir.GetFiles().ToList();

                    zipName += $"_{lastDir.Name}";
                }
            }

            // Both a missing Results folder and an empty latest subfolder reach this check with
            // Count 0.
            if (files.Count > 0)
            {
                var Zip64Flag = false;
                // 4294967296 bytes is 2^32 (4 GiB); for example, two 2.5 GiB files total 5 GiB and
                // set the flag.
                if (files.Sum(x => x.Length) >= 4294967296L)
                {
                    Zip64Flag = true;
                }

                // The temp file path comes from the configuration's storage context for this
                // application and is handed to the zip helper with the file list.
                var tempFilePath = configuration.StorageContext.GetTempFileName(applicationName);

                result.Value = ZipUtils.ZipFilesAndReturnStream(tempFilePath, files, false, 5, Zip64Flag);
            }
            else
            {
                result.Status.Success = false;
                result.Status.Message = "No files to compress";
            }

            return result;
        }

        /// <summary>
        /// Delete the latest results folder, or all results folders when a full cleanup is requested, and the loose files in the results root.
        /// </summary>
        public ActionResult<bool> CleanupResults(Guid customerId, string applicationName, bool fullCleanup = false)
        {
            try
            {
                var projFolder = System.IO.Path.Combine(storageLocationManager.GetProjectRootFolder(customerId, applicationName), RESULTS_DIRECTORY_NAME);

                if (Directory.Exists(projFolder))
                {
                    DirectoryInfo diResultsRoot = new DirectoryInfo(projFolder);
                    // Only the subfolders directly under Results; loose files in the root are
                    // handled after the branch.
                    var allSticks = diResultsRoot.GetDirectories();

                    // A full cleanup deletes every result subfolder recursively; otherwise only
                    // the newest one is deleted.
                    if (fullCleanup)
                    {
                        // Clear everything
                        allSticks.ToList().ForEach(x => Directory.Delete(x.FullName, true));
                    }
                    else
                    {
                        var lastDir = allSticks.OrderBy(d =>
                        {
                            // Refresh re-reads the folder's attributes so the order uses current
                            // CreationTime values, not those cached when GetDirectories ran.
                            d.Refresh();
                            return d.CreationTime;
                        }).LastOrDefault();

                        // Null when Results has no subfolders; then only the loose root files are
                        // removed.
                        if (lastDir != null)
                        {
                            Directory.Delete(lastDir.FullName, true);
                        }
                    }

                    // Runs in both modes and removes each file lying directly in Results through
                    // the SafeFileUtils helper.
                    diResultsRoot.GetFiles().ToList().ForEach(x => SafeFileUtils.RemoveFileSafe(x.FullName));
                }

                return new ActionResult<bool>() { Status = new Status() { Success = true }, Value = true };
            }
            catch (Exception ex)
            {
                // The message holds ex.ToString(), including the stack trace, and Value stays at
                // its default of false.
                return new ActionResult<bool>() { Status = new Status() { Message = ex.ToString(), Success = false } };
            }
        }

        /// <summary>
        /// Get a stream of the results folder created within the given date range as a zip file.
        /// </summary>
        public ActionResult<Stream> GetCompressedReportByDate(Configuration configuration, Guid customerId, string applicationName, DateTime fromDate, DateTime toDate)
        {
            var result = new ActionResult<Stream>() { Status = new Status() { Success = true } };
            var files = new List<FileInfo>();

            var resFolder = System.IO.Path.Combine(storageLocationManager.GetProjectRootFolder(customerId, applicationName), RESULTS_DIRECTORY_NAME);

            files = new List<FileInfo>();
            var zipName = Guid.NewGuid().ToString();

            if (Directory.Exists(resFolder))
            {
                DirectoryInfo diResultsRoot = new DirectoryInfo(resFolder);
                // Keys are full paths, which are unique within one directory, so ToDictionary
                // cannot meet a duplicate key.
                var dicFoldersCreatedOnDates = diResultsRoot.GetDirectories().ToDictionary(n => n.FullName, d => d.CreationTime);

                if (dicFoldersCreatedOnDates.Count > 0) //If there are any reports
                {
                    // Both bounds are exclusive, so a folder created exactly at fromDate or toDate
                    // does not match. When several match, the first in the order GetDirectories
                    // returned wins, which need not be the newest or oldest.
                    var reportFolderPath = dicFoldersCreatedOnDates //Get For One On The Range
                                            .FirstOrDefault(d => fromDate < d.Value && toDate > d.Value).Key;

                    // The Key of a default KeyValuePair is null when no folder falls in the range.
                    if (reportFolderPath != null)
                    {
                        var diReportFolder = new DirectoryInfo(reportFolderPath);

                        if (diReportFolder.Exists)
                        {
                            files = diReportFolder.GetFiles().ToList();

                            zipName += $"_{diReportFolder.Name}";
                        }
                    }
                }
            }

            if (files.Count > 0)
            {
                var tempFilePath = configuration.StorageContext.GetTempFileName(applicationName);
                // As in the latest-report path, Zip64 is requested when the total size is 4 GiB
                // or more.
                result.Value = ZipUtils.ZipFilesAndReturnStream(tempFilePath, files, false, 5, files.Sum(x => x.Length) >= 4294967296L);
            }
            else
            {
                result.Status.Success = false;
                result.Status.Message = "No files to compress";
            }

            return result;
        }
    }
}
