/*
 * Builds the folders and file paths each application uses under one base folder. The constructor
 * picks that folder once from a StorageLocation: either a mapped special folder plus the fixed
 * name, or a folder the caller gives for OtherFolder. The getters join the base, the app name and
 * a part that ends in a backslash, so most results can be extended by plain concatenation. The
 * instance also owns a DatabaseParams created along with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Pri.LongPath;

namespace mireza.Common
{
    public class FolderContext
    {
        public const string CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME = "Harbor Data Tools";
        /// <summary>
        /// Initial value: common application data plus the fixed name. The constructor replaces it,
        /// except for a location that is neither mapped nor OtherFolder, in which case this value
        /// stays.
        /// </summary>
        private string _BaseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"\\{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}\\";

        // Mapping of enum to ?strong? folder type...
        private static Dictionary<StorageLocation, Environment.SpecialFolder> _SpecialFolderMap;
        private DatabaseParams _Context;

        static FolderContext()
        {
            _SpecialFolderMap = new Dictionary<StorageLocation, Environment.SpecialFolder>
            {
                {StorageLocation.ApplicationData, Environment.SpecialFolder.ApplicationData},
                {StorageLocation.LocalApplicationData, Environment.SpecialFolder.LocalApplicationData},
                {StorageLocation.CommonApplicationData, Environment.SpecialFolder.CommonApplicationData}
            };
        }

        public FolderContext(StorageLocation storageLocation, string storageFolder)
        {
            // The base folder is set first, so it is already in place when DatabaseParams receives
            // this instance.
            BaseFolder = (storageLocation, storageFolder);
            Database = new DatabaseParams(this);
        }

        /// <summary>
        /// Create a base folder for the application based on the <paramref name="storageLocation"/>.
        /// </summary>
        /// <param name="storageFolder"></param>
        private (StorageLocation, string) BaseFolder
        {
            // Write-only: there is no getter, so the result is kept in _BaseFolder and read
            // through GetBaseFolder.
            set
            {
                var (storageLocation, storageFolder) = value;

                if (_SpecialFolderMap.ContainsKey(storageLocation))
                {
                    var baseFolder = Environment.GetFolderPath(_SpecialFolderMap[storageLocation]);
                    _BaseFolder = Path.Combine(baseFolder, CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME);
                }
                else if (storageLocation == StorageLocation.OtherFolder)
                {
                    // For OtherFolder the given folder is used as it is, with no fixed subfolder
                    // added; null or empty throws.
                    if (string.IsNullOrEmpty(storageFolder))
                        throw new Exception(
                            "A folder location must be specified when using 'Other Folder' for 'Storage Location'");

                    _BaseFolder = storageFolder;
                }

                // The getters append parts directly, so the base must end in a backslash:
                // "D:\Store" becomes "D:\Store\", and GetDataFolder("App") then gives
                // "D:\Store\App\Data\".
                if (!_BaseFolder.EndsWith("\\"))
                {
                    _BaseFolder += "\\";
                }
            }
        }

        public DatabaseParams Database
        {
            get => _Context;
            private set => _Context = value;
        }

        /// <summary>
        /// Each part ends in a backslash so it can be joined to more parts or a file name by
        /// concatenation.
        /// </summary>
        public static string DataFolderPart => @"Data\";
        public static string StaticFolderPart => @"Static\";
        public static string HistoryFolderPart => @"History\";
        public static string ResultsFolderPart => @"Results\";
        public static string TempFolderPart => @"Temp\";
        public static string DomainsFolderPart => @"Domains\";
        public static string DriveScanPart => @"DriveScan\";
        public static string EnvironmentScanFolderPart => @"EnvironmentScanReport\Data\";

        public string GetEnvironmentScanFolder(string appName)
        {
            return GetApplicationFolder(appName) + EnvironmentScanFolderPart;
        }

        public string GetAuthCacheFileName(string appName)
        {
            return GetApplicationFolder(appName) + StaticFolderPart + "auth-cache.db3";
        }

        public string GetTempFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\" + TempFolderPart;
        }

        public string GetApplicationFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\";
        }

        public string GetDomainHistoryFolder(string domainName)
        {
            // Unlike the other getters, this ignores the configured base and always uses common
            // application data, then Domains\<domain>\History\.
            var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + $"\\{CLOUD_TECHNOLOGY_SOLUTION_FOLDER_NAME}\\";

            return baseFolder + $@"Domains\{domainName}\History\";
        }

        public string GetHistoryFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\" + HistoryFolderPart;
        }

        public string GetDataFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\" + DataFolderPart;
        }

        public string GetStaticFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\" + StaticFolderPart;
        }

        public string GetBaseResultsFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\" + ResultsFolderPart;
        }
        
        public string GetBaseDriveScanResultsFolder(string appName)
        {
            return GetBaseFolder() + appName + "\\" + DriveScanPart;
        }

        public string GetDriveScanResultsFolder(string appName, DateTime dateTime)
        {
            // The folder name is fourteen digits running from year to second, and no trailing
            // backslash is added, unlike the other folder getters.
            return $@"{GetBaseDriveScanResultsFolder(appName)}{dateTime:yyyyMMddHHmmss}";
        }

        public string GetBaseFolder()
        {
            return _BaseFolder;
        }

        /// <summary>
        /// dateTime is a string the caller has already formatted, used as the folder name.
        /// </summary>
        public string GetResultsFolder(string appName, string dateTime)
        {
            return GetBaseResultsFolder(appName) + dateTime + "\\";
        }

        /// <summary>
        /// New GUIDs are drawn until no file of that name exists; only a name is returned, and no
        /// file is created. File and Directory here are the Pri.LongPath versions.
        /// </summary>
        public string GetTempFileName(string appName)
        {
            string fileName = GetTempFolder(appName) + Guid.NewGuid();

            while (File.Exists(fileName))
            {
                fileName = GetTempFolder(appName) + Guid.NewGuid();
            }

            return fileName;
        }

        /// <summary>
        /// Only files directly in the temp folder are removed, each through
        /// SafeFileUtils.RemoveFileSafe; subfolders remain.
        /// </summary>
        public void ClearTempFolder(string appName)
        {
            foreach (string fName in Directory.GetFiles(GetTempFolder(appName)))
            {
                SafeFileUtils.RemoveFileSafe(fName);
            }
        }
    }
}
