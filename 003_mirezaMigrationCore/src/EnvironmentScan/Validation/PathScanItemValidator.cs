/*
 * Checks whether an item's destination path stays within a 400-character limit, for Exchange and
 * SharePoint-family imports only; other import types get an empty list. Validate resets state with
 * Init, then lets AddRootFolder check the folder-to-root mapping. It then cuts the path below the
 * item's root folder, prefixes any configured top-level folder, and joins a type label, the import
 * user, the library and the path into PathToValidate. Entries from both steps end up in one list.
 * Path and PathToValidate keep the latest item's values, so one instance handles one item at a
 * time.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Validates the path limitations in report
    /// </summary>
    public class PathScanItemValidator : AbstractScanItemValidator
    {
        private Configuration _configuration;
        /// <summary>
        /// Characters replaced with "@" in Exchange user names; the set includes the space and the
        /// hyphen.
        /// </summary>
        private Regex _reIllegalLogin;
        private string _path;
        private string _pathToValidate;

        public PathScanItemValidator(Configuration configuration)
            : base()
        {
            _configuration = configuration;
            _reIllegalLogin = new Regex(@"[,#!$%\^&\*;:{}=\-`~()\+™\[\]\\/\ ]");
        }

        public string Path
        {
            get { return this._path; }
            private set { this._path = value; }
        }

        public string PathToValidate
        {
            get { return this._pathToValidate; }
            private set { this._pathToValidate = value; }
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            string userPath;

            // SharePoint, Office365 and OneDrive all count as SharePoint here.
            bool isExchange = item.ImportType == Constants.DataSource.Exchange;
            bool isSharePoint = item.ImportType == Constants.DataSource.SharePoint ||
                                item.ImportType == Constants.DataSource.Office365 ||
                                item.ImportType == Constants.DataSource.OneDrive;

            var spItem = item as SharePoint.SharePointReportItem;
            // Stays the SharePoint constant string unless the item is a SharePointReportItem,
            // whose Library then fills the library segment.
            string libraryName = Constants.DataSource.SharePoint;

            if (spItem != null)
            {
                libraryName = spItem.Library;
            }

            // Other import types get an initialised, empty result.
            if (!(isExchange || isSharePoint))
            {
                //not needed, not relvant, pass the limitation
                Init(item);
                return _result;
            }

            string importDomain = _configuration.ImportDomain;

            // Init must run before AddRootFolder, which appends to _result and reads _item through
            // WrapLimitationConsiderChildEffects.
            Init(item);

            AddRootFolder(item);

            // RootFolder is trimmed on the item itself, so the caller's item keeps the trimmed
            // value after this call.
            item.RootFolder = item.RootFolder.Trim('/', '\\');

            Path = item.Path.Replace('\\', '/');

            // Example: Path "alice/Docs/Sub/file.txt", RootFolder "alice/Docs", MigrateTopFolder
            // false gives startIndex 10 and destinationStart 0, so Path becomes "Sub/file.txt".
            // With MigrateTopFolder true the sum is 0, the > 0 test fails and Path keeps the root.
            int startIndex = 0;

            if (!item.MigrateTopFolder)
            {
                startIndex = item.RootFolder.Length;
            }
            int destinationStart = Path.IndexOf(item.RootFolder);

            // Path is also left as is when the root is not found or reaches the end of the path.
            if (destinationStart > -1 && (destinationStart + startIndex < Path.Length) && (destinationStart + startIndex > 0))
            {
                //checking if item.Path.Length - 1) is needed for not causing an OutOfRangeEx
                //for example: c:\ is an drive-Root, Path is c:\, Rootfolder is c:\, with following Substring the Path remains empty
                Path = Path.Substring(destinationStart + startIndex).TrimStart('/');
            }

            
            // A per-user value is used when a UserConfiguration matches the export name; e.g.
            // top-level folder "/Migrated/" and Path "Sub/file.txt" give "Migrated/Sub/file.txt".
            if(!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
            {
                UserConfiguration userConfiguration = _configuration.UserConfigurations.FirstOrDefault(i => i.ExportName == item.ExportUserName);
                var topLevelFolder = userConfiguration != null 
                    ? MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, userConfiguration)
                    : _configuration.SharePointTopLevelFolder;
                Path = topLevelFolder.TrimStart('/').TrimEnd('/') + "/" + Path;
            }

            string importTypeLabel = string.Empty;
            userPath = item.ImportUserName;
            if (isExchange)
            {
                //mapping label
                importTypeLabel = "Mailbox - Folder";

                // A name that is not a valid address gets "@" plus the import domain. Every
                // illegal character then becomes "@", so "j doe" turns into "j@doe@" followed by
                // the domain.
                if (!mireza.Common.StringUtil.IsValidEmail(userPath))
                {
                    userPath = userPath + "@" + importDomain;
                }
                if (_reIllegalLogin.IsMatch(userPath))
                {
                    userPath = _reIllegalLogin.Replace(userPath, "@");
                    userPath = userPath.TrimStart(' ', '_').TrimEnd(' ');
                }
            }

            if (isSharePoint)
            {
                //mapping label
                importTypeLabel = "User -> Library -> Folder";

                //container is changed neither in name nor in position
                userPath = userPath.Trim('/');
            }

            // Example: SharePoint user "alice", library "Docs" and Path "Sub/file.txt" give "User
            // -> Library -> Folder/alice/Docs/Sub/file.txt". Only lengths above 400 add the Naming
            // entry; exactly 400 passes.
            PathToValidate = string.Format("{0}/{1}/{2}/{3}", importTypeLabel, userPath, libraryName, Path).TrimEnd('/');
            if (PathToValidate.Length > 400)
            {
                _result.Add(new LimitationData(LimitationState.Naming, string.Format("SharePoint URL limit is 400 chars. Full relative path has a length of {0}.({1})", PathToValidate.Length, PathToValidate)));
            }

            return _result;
        }

        /// <summary>
        /// Checks only folders whose report type is neither Office365 nor SharePoint. It normalises
        /// root and path, works out the part of the path below the root into subfolder, and adds a
        /// Naming entry only when that part equals "/".
        /// </summary>
        private void AddRootFolder(ReportItemBase item)
        {
            if (!item.IsFolder ||
                item.ReportType == EnvironmentScanReportType.Office365 ||
                item.ReportType == EnvironmentScanReportType.SharePoint)
                return;

            string rootFolder = item.RootFolder?.Replace(@"\\", "/").Trim('/', '\\');
            string path = item.Path?.Replace(@"\\", "/").Trim('/', '\\');

            // For Box the leading 9-character "__FOLDERS" prefix is removed, e.g. "__FOLDERS/Team"
            // becomes "Team".
            if (item.ReportType == EnvironmentScanReportType.Box)
            {
                if (!string.IsNullOrEmpty(rootFolder) && rootFolder.StartsWith("__FOLDERS"))
                {
                    rootFolder = rootFolder.Substring(9).TrimStart('/');
                }

                if (!string.IsNullOrEmpty(path) && path.StartsWith("__FOLDERS"))
                {
                    path = path.Substring(9).TrimStart('/');
                }
            }

            string subfolder = string.Empty;
            if (string.IsNullOrWhiteSpace(rootFolder))
            {
                //This is the easiest case. The Root-Folder <User/Library> and the Path <User/Library/*> is provided.
                string[] s = path.Split(new[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries);
                // Only a one-segment path sets subfolder, e.g. "alice"; "alice/Docs" leaves it
                // empty.
                if (s.Length == 1)
                {
                    subfolder = s.First();
                }
            }
            else
            {
                //We do have a Root-Folder like <User/Library/Subfolder1/Subfolder2> 
                //but the path is equal to the Root-Folder and not extended by a subfolder 
                //e.g. Path <User/Library/Subfolder1/Subfolder2>
                if (rootFolder.Trim('/', '\\').Length == path.Trim('/', '\\').Length)
                {
                    string[] s = path.Split(new[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (s.Length > 0)
                    {
                        subfolder = s.Last();
                    }
                }
                else
                {
                    if (item.ReportType == EnvironmentScanReportType.FileSystem)
                    {
                        //File system only report. The user reports all his folder under the path <User/*>. The Root-Folder shows the origin sub folder 
                        //The path does have a extensions to the origin
                        //e.g. Path <User/Bookmarks/German> where <Bookmarkes> as Root-Folder, and <German> as Path
                        int startIndex = 0;
                        // Example: root "alice/Bookmarks", path "alice/Bookmarks/German",
                        // MigrateTopFolder false gives startIndex 15 and destinationStart 0, so
                        // subfolder is "German".
                        if (!item.MigrateTopFolder)
                        {
                            startIndex = rootFolder.Length;
                        }
                        int destinationStart = path.IndexOf(rootFolder);

                        if (destinationStart > -1 && destinationStart + startIndex <= path.Length)
                            subfolder = path.Substring(destinationStart + startIndex).TrimStart('/');

                        var lastRootFolder = rootFolder.Split(new[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

                        if (string.Compare(subfolder, "/", System.StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(lastRootFolder.Trim('/', '\\'), "/", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                            return;  //is not new limitation, old limitation has been know not to be nessecary
                    }
                }
            }
            if (string.Compare(subfolder, "/", System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects("Path \"" + PathToValidate + "\" is a 1:1 mapping to the rootfolder and will cause an ERROR during import")));
            }
        }
    }
}
