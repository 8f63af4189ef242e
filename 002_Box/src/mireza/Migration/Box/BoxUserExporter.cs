/*
 * Exports one user's Box drive into the migration queue. ProcessAccount stores the statistics,
 * wraps ExportItem as the per-item callback, builds the Box reader, and walks the drive from the
 * configured folder or from the root "0". That callback is handed to the reader's listing call.
 * ExportItem filters each item, checks migration history, and adds qualifying items to an
 * ItemMigrationJob. The files and folders that come back are then passed to the monitor for import
 * checks. GetStream, GetRefreshedFileSha1 and ExportItem depend on _boxService, _user and
 * _statistics, so CreateBoxService or InitTests must run first.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace mireza.Migration.Box
{
    /// <summary>
    /// mireza Box User Exporter
    /// </summary>
    public class BoxUserExporter : UserExporterBase
    {

        /// <summary>
        /// Box reader built by CreateBoxService or InitTests; stays null until one of them runs.
        /// </summary>
        private BoxServiceReader _boxService;
        /// <summary>
        /// Set in ProcessAccount; ExportItem updates its success and failure counters.
        /// </summary>
        private UserStatistics _statistics;
        /// <summary>
        /// Per-item callback passed to GetAllFilesFolders; it forwards to ExportItem.
        /// </summary>
        private ProcessBoxItemDelegate _processItem;
        /// <summary>
        /// Top-level target folder. When set, items whose parent id is the Box root "0" are
        /// reparented to its Id.
        /// </summary>
        private InternalDocument _internalDocumentTarget;

        /// <summary>
        /// A static constructor is used because _logger is static and inherited from the base
        /// class.
        /// </summary>
        static BoxUserExporter()
        {
            _logger = LogManager.GetLogger("mireza.MigrationLegacy.Box.BoxUserManager");
        }

        /// <summary>
        /// Email of the exporting user. ExportItem only queues items whose owner login equals it,
        /// ignoring case.
        /// </summary>
        private string _defaultSharingRedirect = string.Empty;

        public BoxUserExporter(Configuration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Get disposable stream to Box Drive File
        /// </summary>
        /// <returns></returns>
        public IDisposableSourceStream GetStream()
        {
            // Reserves a temp file name for the application. The returned stream calls the Box
            // reader with the requested byte range and that same temp path.
            string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            return new FileSourceStream(tempFile, (document, from, to) =>
            {
                return _boxService.GetBoxStream(document, from, to, tempFile);
            });
        }

        /// <summary>
        /// Recalculate SHA1 for file
        /// </summary>
        /// <param name="originalLocation"></param>
        /// <returns></returns>
        public FileHashRefresh GetRefreshedFileSha1(string originalLocation)
        {
            BoxFile fileInformation = _boxService.GetFileInformation(originalLocation);
            // Size.Value throws InvalidOperationException when Box returns no size.
            return new FileHashRefresh { Hash = fileInformation.Sha1, FileSize = fileInformation.Size.Value };
        }

        /// <summary>
        /// Process Box item and create demand in export queue
        /// </summary>
        /// <param name="item"></param>
        /// <param name="collaboration"></param>
        /// <returns></returns>
        internal bool ExportItem(BoxItem item, BoxCollection<BoxCollaboration> collaboration)
        {
            // Folders are never queued here, so ExportItem returns false for them.
            if (item.Type == "folder")
            {
                return false;
            }

            bool isTypeFile = item.Type == "file";
            if (!isTypeFile)
            {
                // Only items that are not "file" are checked for ".url". The comparison is
                // case-sensitive, so ".URL" is not skipped.
                string extension = item.Name.GetExtensionSafe();
                if (!string.IsNullOrEmpty(extension) && extension.Equals(".url"))
                {
                    return false;
                }
            }

            // The export id joins the Box item id and the import name; for example, id "123" with
            // import name "jdoe" gives "123-jdoe".
            string exportId = $"{item.Id}-{_user.ImportName}";

            // The configured document rules judge the item by name, kind and dates; a rejected
            // item returns false.
            var document = DocumentFilter.GetDocumentToFilter(exportId, _user.ImportName, isTypeFile, item.Name, item.CreatedAt, item.ModifiedAt);
            if (!DocumentFilter.CheckDocumentRules(_configuration, document))
                return false;

            string itemLocation = GetLocationFromDrive(item, null);
            string userEmail = string.Empty;
            // With no owner, userEmail stays empty and fails the ownership check below unless the
            // redirect email is also empty.
            if (item.OwnedBy != null)
            {
                userEmail = item.OwnedBy.Login;
            }

            // Mutates the caller's item so that anything queued below sees the target folder as
            // its parent.
            if (_internalDocumentTarget != null
                && item.Parent != null
                && item.Parent.Id == "0")
            {
                item.Parent.Id = _internalDocumentTarget.Id;
            }

            bool result = false;

            // The hash covers the item and its collaborations, so a change to either one makes it
            // differ from the stored history.
            string fileHash = CollaborationFormatter.GetHashFile(item, collaboration);
            // The size-based forced remigration is evaluated only for items whose type is not
            // "file". A missing size counts as 0.
            bool forceMigration = (!isTypeFile) ? FileUtils.ForceRemigrationOverSize(_configuration, exportId, item.Size ?? 0) : false;
            if (!forceMigration && !isTypeFile)
            {
                /// Check if Hash or Size ware not changed
                string information;
                // If there is a prior result and nothing forces remigration, the item is recorded
                // as already migrated, counted, and not queued.
                if (MigrationHistoryManager.HadHistoryResult(_configuration, _user.ImportName, exportId, out information))
                {
                    forceMigration = FileUtils.ForceRemigration(_configuration, exportId, information, fileHash, item.Size ?? 0);
                    if (!forceMigration)
                    {
                        _logger.Debug($"File {exportId} already migrated, is not forced remigration nor had modification!");
                        ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, exportId, _user.ImportName, MessageType.Document);
                        return false;
                    }
                    else
                    {
                        _logger.Debug($"File {exportId} already migrated, but is forced remigration or had modification! -> " + fileHash + "/" + information);
                    }
                }
            }

            // Created before the try block so that the catch block can attach the error to this
            // record.
            ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, exportId, _user.ImportName, MessageType.Document);
            ((ItemResult)itemResult).Details = string.Format("[{0}] {1}", itemLocation, isTypeFile ? "File" : "Folder");

            try

            {
                // Items owned by anyone other than the exporting user return false before anything
                // is queued or counted.
                if (!userEmail.Equals(_defaultSharingRedirect, StringComparison.OrdinalIgnoreCase))
                {
                    // Log Item information
                    _logger.Debug("IGNORE! not equals, will be skipped!"
                        , new object[]
                        {
                            _user.ExportName
                            , isTypeFile ? "file": "folder"
                            , itemLocation
                            , item.Id
                            , item.Parent != null && item.Parent.Id != null ? item.Parent.Id : string.Empty
                        });
                    return result;
                }

                // The job is disposed on exit. Only a successful Add saves the result and
                // increments the success count.
                using (ItemMigrationJob queueManager = new ItemMigrationJob(_configuration, _user, exportId, MessageType.Document))
                {
                    if (queueManager.Add(item, collaboration, _statistics, isTypeFile, fileHash, forceMigration))
                    {
                        ((ItemResult)itemResult).Save();
                        _statistics.DocumentExportSuccess += 1;
                        _logger.Debug("Document added to export queue: " + item.Name);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is always counted and saved. It is rethrown only for "file" items;
                // other types return false.
                _statistics.DocumentExportFailure += 1;
                ItemExporterBase.SaveItemError(itemResult, _user.ImportName, exportId, MessageType.Document, ex);

                if (isTypeFile)
                {
                    throw;
                }
            }

            return result;
        }

        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
            // Reads _user rather than the user parameter. Exchange WS import needs exactly one of
            // ProcessDocuments or ProcessSites. Office365 and BoxMultiLicense need
            // ProcessDocuments. Any other platform throws.
            if (_configuration.IsExchangeWsImport())
            {
                if ((_user.ProcessDocuments) && (_user.ProcessSites))
                {
                    throw new Exception("Both flags ProcessDocuments and ProcessSites cannot be activated for same user! ");
                }
                else if ((_user.ProcessDocuments==false) && (_user.ProcessSites==false))
                {
                    throw new Exception("Both flags ProcessDocuments and ProcessSites cannot be deactived at same time for user!");
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                if (_user.ProcessDocuments == false)
                {
                    throw new Exception("Both flags ProcessDocuments cannot be deactived at same time for user!");
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.BoxMultiLicense)
            {
                if (_user.ProcessDocuments == false)
                {
                    throw new Exception("Both flags ProcessDocuments cannot be deactived at same time for user!");
                }
            }
            else
            {
                throw new Exception("BoxUserExporter works only for Office365 or BoxMultilicense target");
            }
        }

        /// <summary>
        /// Migra pastas do Box Drive
        /// </summary>
        /// <param name="statistics"></param>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            // The statistics and the callback must be set before the walk, and the reader must
            // exist before ProcessDocumentsFolders uses it.
            _statistics = statistics;
            _processItem = (item, collaborations) =>
             ExportItem(item, collaborations);
            CreateBoxService();
            ProcessDocumentsFolders();
        }

        private void ProcessDocumentsFolders()
        {
            // update drive to processing level
            _statistics.UpdateStatus("Indexing drive", MigrationState.Processing);

            // A single entry under an empty key, holding the field list serialized from a blank
            // BoxFolder.
            NameValueCollection parameters = new NameValueCollection
            {
                { "", BoxFieldSerializer.SerializeFields(new BoxFolder(), "") }
            };

            // process Top-Level folder
            _internalDocumentTarget = FileUtils.ProcessTopLevelFolder(_configuration, _monitor, _statistics, _user, DocumentLocationType.BoxMyDrive);

            // The defaults walk from the root "0" with no skipped levels. With DocumentsPath set,
            // skipLevels counts the non-empty BuiltPath segments; for example, "/Team/Docs" gives
            // 2. A missing or unnamed folder throws.
            string boxfolderId = "0";
            string nameFolder = string.Empty;
            int skipLevels = 0;
            if (!string.IsNullOrEmpty(_user.DocumentsPath))
            {
                boxfolderId = _user.DocumentsPath;
                BoxFolder boxFolder = _boxService.GetFolderInformation(boxfolderId);
                if (boxFolder != null && !string.IsNullOrEmpty(boxFolder.Name))
                {
                    nameFolder = boxFolder.Name;
                    skipLevels = boxFolder.BuiltPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Count();
                }
                else
                {
                    throw new Exception("Box root folder is not founded, please check configuration! ");
                }
            }

            // Lists the tree with a limit of 1000 and the per-item callback. Files are then
            // enumerated first with backMounted true, and folders after them with false.
            var result = _boxService.GetAllFilesFolders(boxfolderId, parameters, nameFolder, 1000, _processItem, skipLevels);

            var files = result.Where(item => item.Type == "file").ToList();
            ProcessEnumerateItems<BoxItem>(files, true);

            var folders = result.Where(item => item.Type == "folder").ToList();
            ProcessEnumerateItems<BoxItem>(folders, false);
        }

        /// <summary>
        /// Joins ancestor names, skipping root id "0", then appends the item name and "-subtree"
        /// when subtreeLocation is given. For example, ancestors 0 "All Files" and 12 "Team" with
        /// name "a.txt" give "Team/a.txt", which becomes "/Team/a.txt".
        /// </summary>
        private string GetLocationFromDrive(BoxItem item, string subtreeLocation)
        {
            string path = string.Empty;
            if (subtreeLocation != null)
                path = "-" + subtreeLocation;

            string location = string.Join("/",
                item.PathCollection.Entries
                .Where(entry => !entry.Id.Equals("0"))
                .Select(entry => entry.Name)) + "/" + item.Name + path;

            if (!location.StartsWith("/"))
            {
                return "/" + location;
            }
            return location;
        }

        /// <summary>
        /// Without a monitor this only logs. With one, CheckImport runs per item, then
        /// ProcessStoredIds runs once. The file pass (backMounted true) also clears ProcessFolders
        /// before the folder pass.
        /// </summary>
        private void ProcessEnumerateItems<T>(List<T> items, bool backMounted) where T : BoxItem
        {
            for (int i = 0; i < items.Count; i++)
            {
                BoxItem item = items[i];
                string exportId = $"{item.Id}-{_user.ImportName}";
                string location = GetLocationFromDrive(item, null);
                // Log Item information
                _logger.Debug("Item founded! " + location);

                if (_monitor != null)
                {
                    _monitor.CheckImport(exportId, 0, _statistics, MessageType.Document);
                }
            }

            if (_monitor != null)
            {
                _monitor.ProcessStoredIds(_statistics, MessageType.Document);
                if (backMounted)
                {
                    _monitor.ProcessFolders = false;
                }
            }
        }

        private void CreateBoxService()
        {
            // The exporting user's ExportName must be a valid email. The reader uses the export
            // client credentials and the admin email, and SetUp runs before any use. Users who
            // cannot migrate documents throw ExportException.
            if (_user.CanMigrateDocuments())
            {
                // Use Sharing user as DEFAULT!!
                _defaultSharingRedirect = _user.ExportName;
                if (!StringUtil.IsValidEmail(_defaultSharingRedirect))
                {
                    throw new ExportException(string.Format("User {0} is not valid for payload Box import! (use XML to set a valid user!)", _defaultSharingRedirect));
                }

                // Use admin login email to get items information
                _logger.Debug("CreateBoxService, preparing Box API communications using USER POOL and ENTERPRISE ADMIN...");

                // create engine
                _boxService = new BoxServiceReader(_configuration, _user.ImportName, _defaultSharingRedirect, _configuration.BoxClientIdExport, _configuration.BoxClientSecretExport, _configuration.BoxAdminEmailExport, true);

                // start!
                _boxService.SetUp();
                return;
            }

            // not started!
            throw new ExportException("");
        }

        /// <summary>
        /// Sets the user and the reader without calling SetUp; only TestFolderFileRead calls SetUp
        /// itself.
        /// </summary>
        public void InitTests(string exportName, string exportEmail)
        {
            _defaultSharingRedirect = exportEmail;
            _user = new UserConfiguration(_configuration) { ExportName = exportName, ImportName = exportName };
            _boxService = new BoxServiceReader(_configuration, _user.ImportName, _defaultSharingRedirect, _configuration.BoxClientIdExport, _configuration.BoxClientSecretExport, _configuration.BoxAdminEmailExport, true);
        }

        public void TestUsers(string userEmail)
        {
            _boxService.GetUsers(1, userEmail);
        }

        public void TestGroups()
        {
            _boxService.GetGroups(1);
        }

        public void TestFolderFileRead()
        {
            _boxService.SetUp();
            _boxService.GetFolderInformation("0");
        }

        /// <summary>
        /// ExportItem, which fills this callback, returns true only when the item was added to the
        /// export queue.
        /// </summary>
        public delegate bool ProcessBoxItemDelegate(BoxItem item, BoxCollection<BoxCollaboration> collaboration);
    }
}
