/*
 * Builds every folder and file path the tools use below one base storage folder, chosen at
 * construction from a system folder or a caller-supplied path. The constructor fixes that base and
 * makes sure it ends with a directory separator. Only then does it create DatabaseParams with this
 * context. Paths are then built by plain string concatenation of the base, an application name and
 * the static folder parts, each of which also ends in a separator. CleanFilesUploads and
 * ClearTempFolder delete files in that tree, and the domain helpers build from the common
 * application data folder instead of the chosen base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mireza.Common.Extensions;
using NLog;
using IO = System.IO;  // Pri.LongPath stand-in hands on to System.IO

namespace mireza.Common
{
    public class FolderContext
    {
        /// <summary>
        /// Name of the tool folder placed under the chosen system folder.
        /// </summary>
        public const string CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME = "Northwind Migration Tools";
        public const string AUTH_CACHE = "auth-cache";

        private DatabaseParams _database;

        /// <summary>
        /// The storage folder is set first so the base path is already final when DatabaseParams
        /// receives this instance.
        /// </summary>
        public FolderContext(StorageLocation storageLocation, string storageFolder)
        {
            SetStorageFolder(storageLocation, storageFolder);
            SetDatabaseParams(new DatabaseParams(this));
        }

        private static readonly Logger Logger = LogManager.GetLogger("FolderContext");
        /// <summary>
        /// Default base, kept when storageLocation is neither in StorageLocations nor OtherFolder.
        /// Field initializers run before the constructor body, so it is in place before
        /// SetStorageFolder runs.
        /// </summary>
        private string _storageFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"{IO.Path.DirectorySeparatorChar}{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}{IO.Path.DirectorySeparatorChar}";

        /// <summary>
        /// Maps the three system-folder choices to Environment.SpecialFolder. OtherFolder has no
        /// entry and uses the caller-supplied path instead.
        /// </summary>
        private static readonly Dictionary<StorageLocation, Environment.SpecialFolder> StorageLocations = new Dictionary<StorageLocation, Environment.SpecialFolder> {
            { StorageLocation.ApplicationData, Environment.SpecialFolder.ApplicationData },
            { StorageLocation.LocalApplicationData, Environment.SpecialFolder.LocalApplicationData },
            { StorageLocation.CommonApplicationData, Environment.SpecialFolder.CommonApplicationData }
        };

        /// <summary>
        /// For known locations, the tool folder is created under the system folder. A failure to
        /// check or create it is logged and swallowed, so construction still succeeds and later
        /// file operations are the first to fail. For OtherFolder, the given path is used as is and
        /// not created; storageFolder is ignored for every other location.
        /// </summary>
        private void SetStorageFolder(StorageLocation storageLocation, string storageFolder)
        {
            if (StorageLocations.ContainsKey(storageLocation))
            {
                string folderPath = Environment.GetFolderPath(StorageLocations[storageLocation]);
                _storageFolder = IO.Path.Combine(folderPath, CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME);

                try
                {
                    if (!IO.Directory.Exists(_storageFolder))
                    {
                        IO.Directory.CreateDirectory(_storageFolder);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed Checking or Creating directory: {AppDataFolder}", _storageFolder);
                }
            }
            else if (storageLocation == StorageLocation.OtherFolder)
            {
                if (string.IsNullOrEmpty(storageFolder))
                {
                    throw new ArgumentException("A folder location must be specified when using 'Other Folder' for 'Storage Location'", "storageFolder");
                }

                _storageFolder = storageFolder;
            }

            // Guarantees a trailing separator, since every Get method appends to the base without
            // adding one. Example on Windows: "D:\Store" becomes "D:\Store\", and
            // GetDataFolder("App") then yields "D:\Store\App\Data\".
            if (!_storageFolder.EndsWith(IO.Path.DirectorySeparatorChar.ToString()))
            {
                _storageFolder = $"{_storageFolder}{IO.Path.DirectorySeparatorChar}";
            }
        }

        /// <summary>
        /// Walks two levels of GUID-named folders, account then job, under the base and clears the
        /// files in each job's Files and Uploads folders. Folders whose names do not parse as a
        /// GUID are skipped. GetDirectories throws if the base folder does not exist.
        /// </summary>
        public void CleanFilesUploads()
        {
            foreach (string accountFolder in IO.Directory.GetDirectories(GetBaseFolder()))
            {
                if (Guid.TryParse(GetFolderName(accountFolder), out Guid resultAccount))
                {
                    foreach (string jobFolder in IO.Directory.GetDirectories(accountFolder))
                    {
                        if (Guid.TryParse(GetFolderName(jobFolder), out Guid resultJob))
                        {
                            CleanFilesForSpecificFolder(jobFolder, "Files");
                            CleanFilesForSpecificFolder(jobFolder, "Uploads");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only files directly in the folder are passed on; subfolders and their contents are left
        /// as they are.
        /// </summary>
        private static void CleanFilesForSpecificFolder(string jobFolder, string specificFolder)
        {
            var dataPath = $"{jobFolder}{IO.Path.DirectorySeparatorChar}{specificFolder}";

            // If Directory Exists then process files
            if (IO.Directory.Exists(dataPath))
            {
                SafeFileUtils.RemoveFileSafe(IO.Directory.GetFiles(dataPath));
            }
        }

        public DatabaseParams Database
        {
            get { return _database; }
        }

        private void SetDatabaseParams(DatabaseParams database)
        {
            _database = database;
        }

        public string GetBaseFolder()
        {
            return _storageFolder;
        }

        /// <summary>
        /// Each folder part ends with a separator, so parts can be appended to each other and to an
        /// application folder.
        /// </summary>
        public static string DataFolderPart
        {
            get { return $"Data{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string StaticFolderPart
        {
            get { return $"Static{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string HistoryFolderPart
        {
            get { return $"History{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string FailedItemsFolderPart
        {
            get { return $"FailedItems{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string FailedItemFilesFolderPart
        {
            get { return $"FailedItemFiles{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string ResultsFolderPart
        {
            get { return $"Results{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string TempFolderPart
        {
            get { return $"Temp{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string MigrationReadinessScanPart
        {
            get { return $"ReadinessScan{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string DomainsFolderPart
        {
            get { return $"Domains{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string DriveScanPart
        {
            get { return $"DriveScan{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string EnvironmentScanRootFolderPart
        {
            get { return $"EnvironmentScanReport{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string EnvironmentScanDataFolderPart
        {
            get { return $"EnvironmentScanReport{IO.Path.DirectorySeparatorChar}Data{IO.Path.DirectorySeparatorChar}"; }
        }

        /// <summary>
        /// History comes first here, so this is a subfolder of History, not of
        /// EnvironmentScanReport.
        /// </summary>
        public static string EnvironmentScanHistoryFolderPart
        {
            get { return $"History{IO.Path.DirectorySeparatorChar}EnvironmentScanReport{IO.Path.DirectorySeparatorChar}"; }
        }

        public static string EnvironmentScanStatisticsFolderPart
        {
            get { return $"EnvironmentScanReport{IO.Path.DirectorySeparatorChar}Statistics{IO.Path.DirectorySeparatorChar}"; }
        }

        public string GetEnvironmentScanDataFolder(string appName)
        {
            return GetApplicationFolder(appName) + EnvironmentScanDataFolderPart;
        }

        public string GetEnvironmentScanRootFolder(string appName)
        {
            return GetApplicationFolder(appName) + EnvironmentScanRootFolderPart;
        }

        public string GetEnvironmentScanHistoryFolder(string appName)
        {
            return GetApplicationFolder(appName) + EnvironmentScanHistoryFolderPart;
        }

        public string GetEnvironmentScanStatisticsFolder(string appName)
        {
            return GetApplicationFolder(appName) + EnvironmentScanStatisticsFolderPart;
        }

        /// <summary>
        /// With the default prefix and app "App", this gives {base}App\Static\e4-auth-cache.db3.
        /// </summary>
        public string GetAuthCacheFileName(string appName, string prefix = "e4-")
        {
            return GetApplicationFolder(appName) + StaticFolderPart + prefix + AUTH_CACHE + ".db3";
        }

        public string GetTempFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{TempFolderPart}";
        }

        public string GetResourcesFolder()
        {
            return $"{GetBaseFolder()}Resources{IO.Path.DirectorySeparatorChar}";
        }

        public string GetApplicationFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// Domain paths start from the common application data folder with literal backslashes,
        /// whatever storage location the constructor was given. Example: domain "d1" gives {common
        /// data}\{tool folder}\Domains\d1\History\.
        /// </summary>
        public string GetDomainHistoryFolder(string domainName)
        {
            var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"\\{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}\\";
            return baseFolder + DomainsFolderPart + domainName + "\\" + HistoryFolderPart;
        }

        public string GetDomainFailedItemFolder(string domainName, string configurationId)
        {
            var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"\\{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}\\";
            return $"{baseFolder}{DomainsFolderPart}{domainName}{IO.Path.DirectorySeparatorChar}{FailedItemsFolderPart}{configurationId}{IO.Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// Unlike the other folder helpers, this path has no trailing separator.
        /// </summary>
        public string GetDomainFailedItemFileFolder(string domainName)
        {
            return (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"\\{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}\\") + FailedItemFilesFolderPart + domainName;
        }

        public string GetDomainStaticFolder(string domainName)
        {
            var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Northwind Migration Tools\\";
            return baseFolder + DomainsFolderPart + domainName + "\\" + StaticFolderPart;
        }

        public string GetHistoryFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{HistoryFolderPart}";
        }

        public string GetDataFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{DataFolderPart}";
        }

        public string GetStaticFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{StaticFolderPart}";
        }

        public string GetBaseResultsFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{ResultsFolderPart}";
        }

        public string GetBaseMigrationReadinessScanResultsFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{MigrationReadinessScanPart}";
        }

        public string GetMigrationReadinessScanResultsFolder(string appName, DateTime dateTime)
        {
            // The timestamp is appended as 14 digits, year through second, with no trailing
            // separator, so two scans started in the same second get the same folder name.
            return $"{GetBaseMigrationReadinessScanResultsFolder(appName)}{dateTime:yyyyMMddHHmmss}";
        }

        public string GetBaseDriveScanResultsFolder(string appName)
        {
            return $"{GetBaseFolder()}{appName}{IO.Path.DirectorySeparatorChar}{DriveScanPart}";
        }

        public string GetDriveScanResultsFolder(string appName, DateTime dateTime)
        {
            return $"{GetBaseDriveScanResultsFolder(appName)}{dateTime:yyyyMMddHHmmss}";
        }

        /// <summary>
        /// Takes the timestamp as an already formatted string and, unlike the scan result methods,
        /// ends the path with a separator.
        /// </summary>
        public string GetResultsFolder(string appName, string dateTime)
        {
            return $"{GetBaseResultsFolder(appName)}{dateTime}{IO.Path.DirectorySeparatorChar}";
        }

        /// <summary>
        /// Draws GUID names until one does not exist as a file. Neither the file nor the temp
        /// folder is created here.
        /// </summary>
        public string GetTempFileName(string appName)
        {
            string fileName = GetTempFolder(appName) + Guid.NewGuid();
            while (IO.File.Exists(fileName))
            {
                fileName = GetTempFolder(appName) + Guid.NewGuid();
            }

            return fileName;
        }

        /// <summary>
        /// Deletes only the files directly in the temp folder. GetFiles throws if the folder is
        /// missing.
        /// </summary>
        public void ClearTempFolder(string appName)
        {
            SafeFileUtils.RemoveFileSafe(IO.Directory.GetFiles(GetTempFolder(appName)));
        }

        /// <summary>
        /// Returns the last path segment, which is the folder name for paths without a trailing
        /// separator, the form Directory.GetDirectories returns.
        /// </summary>
        internal static string GetFolderName(string path)
        {
            return IO.Path.GetFileName(path);
        }
    }
}
