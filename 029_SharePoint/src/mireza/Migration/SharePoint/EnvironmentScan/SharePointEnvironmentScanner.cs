/*
 * Scans one SharePoint or Office 365 group site for a migration environment report, and counts
 * libraries, folders, files, sharing links and permissions into per-item statistics, per-library
 * database rows and one HTML report row. Process runs ProcessUser on a worker task. ProcessUser
 * resolves a group to its site URL, picks a reader and config for the platform, then walks the
 * libraries. The reader is handed ProcessLibraryFilesFolderReport as a delegate and calls back
 * with items. Each item is checked against the document rules, validated, saved as a scan unit and
 * added to the library row. Shared state is the base class statistics, the library statistic store
 * and a dictionary of anonymous link counts keyed by item id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.EnvironmentScan.Validation;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Report.EnvironmentScan;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.MigrationApi;
using mireza.Migration.SharePoint.O365Group.Service;
using MelveVia.Grpc.Common.Models;
using NLog;
using Task = System.Threading.Tasks.Task;

namespace mireza.Migration.SharePoint.EnvironmentScan
{
    public class SharePointEnvironmentScanner : EnvironmentScanner<SharePointOneDriveEnvironmentScanUnit, SharePointOneDriveEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
    {
        #region fields

        /// <summary>
        /// Compared with an item's CheckOutType. Any other value counts the file as checked out,
        /// both in the totals and in the unit's IsCheckedOut flag.
        /// </summary>
        private const int CheckOutTypeNone = 2;

        /// <summary>
        /// The logger name comes from the declaring type's full name, found by reflection.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType?.FullName);

        private readonly ISharePointServiceFactory _serviceFactory;

        /// <summary>
        /// Maps an item UniqueId to the anonymous link count recorded for it, so children can look
        /// up their parent's count. The shown code only adds and updates entries. It is concurrent,
        /// so reader callbacks on different threads can share it.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _itemsDictionary = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Store for SharePointUserLibraryReport rows, one per library Id. AddLibraryToUserReport
        /// saves the rows and the item handlers increment their counters.
        /// </summary>
        private readonly IDbAccess _libraryStatisticDbAccess;

        /// <summary>
        /// Used to check if an error will be thrown on migration if copying permissions
        /// </summary>
        private readonly HashSet<RoleDefId> _permissionLevelsWhichChecksFolderInheritance = new HashSet<RoleDefId>
        {
            RoleDefId.Contribute,
            RoleDefId.Design,
            RoleDefId.Edit,
            RoleDefId.FullControl,
            RoleDefId.Read,
            RoleDefId.Viewer
        };

        #endregion

        #region public

        #region ctor

        /// <summary>
        /// Env Scan for SharePoint
        /// </summary>
        public SharePointEnvironmentScanner(Configuration configuration, ISharePointServiceFactory sharePointServiceFactory, IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator) : base(configuration, htmlReportWriter, dbAccessCreator)
        {
            // Kept to build the reader for each scanned site in GetSharePointReader.
            _serviceFactory = sharePointServiceFactory;
            // Created once per scanner, with the application name from the configuration, and
            // shared by every library of the scan.
            _libraryStatisticDbAccess = dbAccessCreator.Create(configuration, typeof(SharePointUserLibraryReport), _configuration.ApplicationName, true, false);
        }

        #endregion ctor

        #region InitValidators

        protected override void InitValidators()
        {
            // The base validators come first, then the external-sharing validator is appended to
            // the same list.
            base.InitValidators();
            _exchangeScanItemValidators.Add(new SharePointExternalSharedItemValidator());
        }

        #endregion InitValidators

        #region Process

        public async Task Process(EnvironmentScanProcessOptions options)
        {
            // Options must be set before any processing, because ProcessUserLibraries reads
            // Options.ReportOnFilePermissions into the context.
            Options = options;
            InitValidators();

            // The whole scan runs synchronously inside one worker task. ProcessUser catches its
            // own exceptions, so the awaited task finishes normally even when the scan fails.
            await Task.Run(() =>
            {
                ProcessUser(options.ItemToScan);
            });

        }

        #endregion Process

        #endregion public

        #region private

        private void ProcessUser(ItemToScan entity)
        {
            try
            {
                // Runs first, with the item key as text, so that the statistics saved in the
                // finally block exist before any counting starts.
                InitStatisticsDb(entity.ItemKey.ToString());

                // check SharePoint admin url if Office 365
                if (_configuration.MigrationPlatform == MigrationPlatformExport.Office365)
                {
                    // Only for Office 365 exports, this checks the SharePoint admin URL from the
                    // export domain, the hybrid flag and the configured admin URL.
                    OneDriveHelper.GetCheckSharePointAdminUrl(_configuration.ExchangeWsDomainNameExport, _configuration.SharePointHybridExport, _configuration.SharePointAdminUrlExport);
                }

                try
                {
                    // Only team site, Teams and Office 365 group export types are scanned. Any
                    // other type does nothing here, but the statistics are still saved in the
                    // finally block.
                    if (IsTeamSiteEntity(entity.ExportType))
                    {
                        // This has to come before GetSharePointReader, because it may swap
                        // ExportUserName for the group's site URL, which the reader is then built
                        // with.
                        UpdateO365GroupEntity(entity);
                        ProcessUserLibraries(entity, GetSharePointReader(entity));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the group lookup or the library walk is logged here, so the
                    // outer catch only sees failures from the setup steps above.
                    _logger.Error(ex, "Error processing User {0}", entity.ExportUserName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error processing User OneDrive Report");
            }
            finally
            {
                // Statistics are saved on every path, including after errors.
                _statistics.Save();
            }
        }

        private bool IsTeamSiteEntity(string exportType)
        {
            // A new list is built on each call. The match is exact and case-sensitive, through
            // List.Contains with string equality.
            return new List<string>()
            {
                ExportType.SharePointTeamSite,
                ExportType.SharePointTeamSiteTeams,
                ExportType.SharePointO365Group,
                ExportType.SharePointO365GroupTeams
            }.Contains(exportType);
        }

        private bool IsOneDriveEntity(string exportType)
        {
            // Decides context.IsTeamSite, which selects team site mode in the config and in the
            // reader setup. Its list holds three of the four types accepted by IsTeamSiteEntity;
            // SharePointTeamSiteTeams is not in it.
            return new List<string>()
            {
                ExportType.SharePointTeamSite,
                ExportType.SharePointO365Group,
                ExportType.SharePointO365GroupTeams
            }.Contains(exportType);
        }


        private ISharePointReportServiceReader GetSharePointReader(ItemToScan entity)
        {
            // Every platform other than Office 365 gets the on-premise reader. Office 365 uses the
            // Migration API reader when SharePointOnlineMigrationApiExport is set, and the regular
            // reader otherwise.
            if (_configuration.MigrationPlatform != MigrationPlatformExport.Office365)
            {
                return _serviceFactory.SharePointOnPremiseServiceReaderReport(entity.ImportUserName, entity.ExportUserName);
            }

            if (_configuration.SharePointOnlineMigrationApiExport)
            {
                return _serviceFactory.SharePointMigrationApiServiceReportReader(entity.ImportUserName, entity.ExportUserName);
            }

            return _serviceFactory.SharePointServiceReaderReport(entity.ImportUserName, entity.ExportUserName);
        }

        /// <summary>
        /// Processes all Libraries of the User-OneDrive
        /// </summary>
        /// <param name="entity">UserInfo</param>
        /// <param name="oneDriveService"></param>
        private void ProcessUserLibraries(ItemToScan entity, ISharePointReportServiceReader oneDriveService)
        {
            try
            {
                // The context gathers every per-site count and is written as one HTML row in the
                // finally block below.
                SharePointScanProcessUserContext context = new SharePointScanProcessUserContext(entity, Options.ReportOnFilePermissions);

                // The root folder is taken before the "Shared Documents" reset below, so the
                // context keeps the original value while entity.Folder may become empty.
                context.RootFolder = entity.Folder;
                context.IsTeamSite = IsOneDriveEntity(entity.ExportType);

                //ensure SharePoint root folder is empty - no migration to teams not supported now!
                if (entity.Folder == "Shared Documents")
                {
                    // An empty folder lets LibrariesToProcess choose libraries without a folder
                    // filter.
                    entity.Folder = String.Empty;
                }

                try
                {
                    // Init Document-Migration-Api to fetch Folders ad Files.
                    IOneDriveConfig config = FetchConfig(entity, context.IsTeamSite);

                    // SetUp must run before LibraryLists and Config are read from the reader.
                    oneDriveService.SetUp(context.IsTeamSite, config, true);

                    // fetch all Libraries of User
                    List<InternalSharePointList> libraryLists = OneDriveHelper.LibrariesToProcess(entity.Folder, oneDriveService.LibraryLists, context.ExportName, out string logMessage);
                    // A non-empty log message is recorded as a non-fatal error and the scan goes
                    // on with whatever libraries were returned.
                    if (!String.IsNullOrEmpty(logMessage))
                    {
                        SetSharePointScanProcessUserContextRootFolderData(context);

                        AddError(entity.ExportUserName, $"Folder exists in User {entity.ExportUserName} OneDrive. Valid Folder relativ paths start with \"Documents/FOLDER_NAME\": {logMessage}", false);
                    }

                    // The callback the reader uses for files and folders. It is passed to
                    // ProcessFilesFoldersReport for each library together with the context.
                    ProcessReportItemDelegate libraryItemDelegate = ProcessLibraryFilesFolderReport;
                    // Stays 0 when no authenticate URL is configured. Every library row then
                    // records zero site collection administrators.
                    int totalSiteCollectionAdministratorsCount = 0;

                    // check Site-Collection Admin
                    if (!String.IsNullOrEmpty(oneDriveService.Config.AuthenticateUrl)) // skip if not given
                    {
                        // The site title comes from here. If it stays empty,
                        // SetSharePointScanProcessUserContextRootFolderData later fills it from
                        // the export name.
                        SharePointSiteDetail web = oneDriveService.GetSiteDetails(oneDriveService.Config.AuthenticateUrl);

                        context.SiteTitle = web.Title;
                        totalSiteCollectionAdministratorsCount = web.CollectionAdministrators.Count;
                        // The admin count is added to the site context and to the overall
                        // statistics, once per site, not per library.
                        context.TotalSiteCollectionAdministrators += totalSiteCollectionAdministratorsCount;
                        _statistics.Entity.TotalSiteCollectionAdministrators += totalSiteCollectionAdministratorsCount;
                    }


                    foreach (InternalSharePointList list in libraryLists)
                    {
                        // The library row is saved before its items are walked, because item
                        // handlers increment counters on the row with the same library Id.
                        AddLibraryToUserReport(list, context, totalSiteCollectionAdministratorsCount);
                        // Errors are caught per library, so one library that fails to load is
                        // logged and reported, and the loop moves on to the next one.
                        try
                        {
                            oneDriveService.ProcessFilesFoldersReport(list, libraryItemDelegate, context);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Error processing Library {LibraryName}. ex={Message}",list.Title, ex.GetFlattenedMessage());
                            AddError(entity.ExportUserName, $"Error fetching content from library {list.Title}", false);
                        }
                    }

                    // Runs once after all libraries, against the totals gathered in the context.
                    CheckMigrationLimits(context);
                }
                catch (Exception ex)
                {
                    // NotRun marks a setup or listing failure, and the finally block keeps it
                    // instead of setting a final status.
                    context.ScanStatus = SharePointScanProcessUserContext.ScanProcessStatus.NotRun;
                    _logger.Error(ex, $"Error processing Items");
                }
                finally
                {
                    // Runs again here so the report row has a site title even after a failure.
                    SetSharePointScanProcessUserContextRootFolderData(context);

                    if (context.ScanStatus != SharePointScanProcessUserContext.ScanProcessStatus.NotRun)
                    {
                        // A successful scan ends as NoData when the context counted no items and
                        // as Completed otherwise.
                        context.ScanStatus = context.IsZeroItems ? SharePointScanProcessUserContext.ScanProcessStatus.NoData : SharePointScanProcessUserContext.ScanProcessStatus.Completed;
                    }

                    // The row is written on every path, so every scanned site shows up in the HTML
                    // report.
                    _htmlReportWriter.WriteSingleUserFileReportRow(context);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error processing Items {0}", ex.GetFlattenedMessage());
                // Catches failures from creating the context or writing the row. Unlike the
                // per-library errors, this one is added with the last flag set to true.
                AddError(entity.ExportUserName, $"Error fetching content from TeamSite {entity.ExportUserName}, possible SHAREPOINT_GET_LISTS_ENTITY_NULL or INCORRECT_PERMISSIONS!", true);
            }
        }

        /// <summary>
        /// If TeamSite and no site title is given, take the title from the last part of the export name
        /// </summary>
        /// <param name="context"></param>
        private static void SetSharePointScanProcessUserContextRootFolderData(SharePointScanProcessUserContext context)
        {
            // set Sitetitle for TeamSite to ensure that data will be inserted on all items
            if (context.IsTeamSite && !String.IsNullOrEmpty(context.ExportName) && String.IsNullOrEmpty(context.SiteTitle))
            {
                // For example, an export name "/sites/Sales/" is trimmed to "sites/Sales" and
                // split on '/', and the title becomes "Sales". It only fills an empty title on a
                // team site.
                context.SiteTitle = context.ExportName.Trim('/').Split('/').Last();
            }
        }


        private IOneDriveConfig FetchConfig(ItemToScan entity, bool isTeamSiteEntity)
        {
            // On-premise configs use the on-premise domain plus the MySite and team site URLs.
            // Office 365 configs use only the Exchange web services export domain.
            if (_configuration.MigrationPlatform != MigrationPlatformExport.Office365)
            {
                return new SharePointOnPremiseConfig(_configuration.SharePointOnPremiseDomainNameExport, entity.ExportUserName, isTeamSiteEntity,
                    _configuration.SharePointOnPremiseMySiteUrlExport, _configuration.SharePointOnPremiseTeamSiteUrlExport);
            }

            return new OneDriveConfig(_configuration.ExchangeWsDomainNameExport, entity.ExportUserName, isTeamSiteEntity);
        }


        private void UpdateO365GroupEntity(ItemToScan entity)
        {
            // Only the two group export types are handled. Team site entities pass through
            // unchanged.
            if (ExportType.SharePointO365Group.Equals(entity.ExportType) || ExportType.SharePointO365GroupTeams.Equals(entity.ExportType))
            {
                IGraphServiceReader graphServiceReader = new GraphServiceFactory().CreateServiceReader(new ConfigurationResolver(_configuration, true, false));

                // A name that is not a valid e-mail is turned into an address with the export
                // domain first, because the group lookup below works by e-mail.
                if (!StringUtil.ContainsValidEmail(entity.ExportUserName))
                {
                    _logger.Debug("Retrieve SPO url for MigrationUserName", entity.ExportUserName);
                    entity.ExportUserName = AsUserEmailHelper.ImportExportAsEmailAddress(entity.ExportUserName, _configuration.ExchangeWsDomainNameExport, true);
                    _logger.Debug("resolved SPO url for MigrationUserName", entity.ExportUserName);
                }

                InternalO365Group o365Group = graphServiceReader.GetInternalGroupByEmail(entity.ExportUserName);
                if (o365Group == null)
                {
                    // The exception is caught and logged in ProcessUser, so the site's libraries
                    // are skipped.
                    throw new Exception(entity.ExportUserName + " is not an Office 365 group");
                }

                string internalGroupSharePointUrl = graphServiceReader.GetO365GroupSharePointUrl(o365Group.GroupId);

                // When the group has no SharePoint URL, ExportUserName stays the resolved e-mail
                // address and the reader is built with that.
                if (!String.IsNullOrEmpty(internalGroupSharePointUrl))
                {
                    entity.ExportUserName = internalGroupSharePointUrl;
                }
            }
        }


        /// <summary>
        /// Calculates the Depth (hierarchy) of folders and files in a library
        /// </summary>
        /// <param name="fileFolder">Folder or File</param>
        /// <param name="library"></param>
        /// <returns></returns>
        private long CalculateItemDepth(InternalSharePointItem fileFolder, InternalSharePointList library)
        {
            // 1. Calculate folder path
            fileFolder.Folder = (OneDriveHelper.GetFolderPathIncludingLibraryTitle(fileFolder.ServerRelativeUrl, library.ServerRelativeUrl, library.Title, _configuration, null) + "/" + fileFolder.Name).Trim('/');

            // Also sets fileFolder.Folder, which later steps read as the item's path. For example,
            // if the combined path is "Documents/A/report.docx", the split gives 3 segments. A
            // file then gets depth 2, and a folder "Documents/A" keeps 2.
            long depth = fileFolder.Folder.Trim('/').Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries).LongCount();

            if (depth > 0 && !fileFolder.IsFolder)
            {
                // A file does not add a folder level, so its depth is the number of its parent
                // segments. The check for > 0 stops a file with an empty path from going to -1.
                depth--;
            }

            return depth;
        }


        /// <summary>
        /// Checks File or Folder for unique permissions + external usage (AnonymousView or AnonymousEdit)
        /// </summary>
        /// <param name="spoDocumentFolder"></param>
        /// <param name="context">From Root to File</param>
        /// <returns></returns>
        private bool CheckExternalSharedExternally(InternalSharePointItem spoDocumentFolder, SharePointScanProcessUserContext context)
        {
            // Items without sharing information return false and are never stored in the
            // dictionary.
            bool anyFileInPathIsSharedExternally = false;
            if (spoDocumentFolder.ObjectSharingSettings != null && spoDocumentFolder.ObjectSharingSettings.ObjectSharingInformation != null)
            {
                int anonymousLinkCountFile = CountAnonymousLinkSharings(spoDocumentFolder);

                // TryAdd keeps the first count seen for a duplicate id. The indexer write below
                // can raise it later.
                _itemsDictionary.TryAdd(spoDocumentFolder.UniqueId, anonymousLinkCountFile);
                if (!String.IsNullOrEmpty(spoDocumentFolder.ParentId))
                {
                    //has value ?
                    if (_itemsDictionary.ContainsKey(spoDocumentFolder.ParentId))
                    {
                        // When the parent has already been seen, the larger of its recorded
                        // anonymous-link count and the item's own count is taken. So a child
                        // inherits the parent's links and is counted as externally shared through
                        // the path, even when it has no links itself. This works only if parents
                        // are handed in before their children, because an unseen parent leaves the
                        // item's own count in place.
                        anonymousLinkCountFile = Math.Max(anonymousLinkCountFile, _itemsDictionary[spoDocumentFolder.ParentId]);
                    }
                }

                // check SharedWithUsersCollection first
                if (spoDocumentFolder.ObjectSharingSettings.ObjectSharingInformation.IsSharedWithGuest || anonymousLinkCountFile > 0)
                {
                    // Guest sharing with no anonymous links returns true but adds 0 here. For
                    // example, a child of a parent recorded with 2 links adds 2.
                    context.TotalUserExternalPermissionCount += anonymousLinkCountFile;
                    _statistics.Entity.TotalExternalPermissionCount += anonymousLinkCountFile;
                    anyFileInPathIsSharedExternally = true;

                    // Stores the count, which may come from the parent, so grandchildren inherit
                    // it too.
                    _itemsDictionary[spoDocumentFolder.UniqueId] = anonymousLinkCountFile;
                }

                // check SharedWithUsersCollection - Sharing with z.Bsp external users
                if (spoDocumentFolder.ObjectSharingSettings.ObjectSharingInformation.SharedWithUsersCollection != null)
                {
                    bool isSharedwithExtUsers = spoDocumentFolder.ObjectSharingSettings.ObjectSharingInformation.SharedWithUsersCollection
                    .Any(user => user.IsExternalUser);

                    if (isSharedwithExtUsers)
                    {
                        // External users add one per item, however many external users the item is
                        // shared with.
                        context.TotalUserExternalPermissionCount++;
                        _statistics.Entity.TotalExternalPermissionCount++;
                        anyFileInPathIsSharedExternally = true;
                    }
                }

            }

            return anyFileInPathIsSharedExternally;
        }

        /// <summary>
        /// This method counts the AnonymousViewLink and AnonymousEditLink for a file
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static int CountAnonymousLinkSharings(InternalSharePointItem file)
        {
            // Counts each non-empty link URL once: both links give 2, only a view link gives 1,
            // none gives 0. The caller has already checked that the sharing settings are not null.
            int anonymousLinkCountFile = 0;
            if (!String.IsNullOrEmpty(file.ObjectSharingSettings.ObjectSharingInformation.AnonymousEditLink))
            {
                anonymousLinkCountFile++;
            }
            if (!String.IsNullOrEmpty(file.ObjectSharingSettings.ObjectSharingInformation.AnonymousViewLink))
            {
                anonymousLinkCountFile++;
            }

            return anonymousLinkCountFile;
        }

        /// <summary>
        /// Processing File or Folder
        /// </summary>
        /// <param name="library"></param>
        /// <param name="spoDocumentFolder"></param>
        /// <param name="context"></param>
        /// <returns>true = file and migrations rules exists, false = folder or file shouldn't be migrated</returns>
        private bool ProcessLibraryFilesFolderReport(InternalSharePointList library, InternalSharePointItem spoDocumentFolder, SharePointScanProcessUserContext context)
        {
            try
            {
                // Runs first because it sets spoDocumentFolder.Folder, which
                // UpdateStatisticDataAndWriteReport uses for the path, parent path and path depth.
                long fileDepth = CalculateItemDepth(spoDocumentFolder, library);

                // Folders get an empty extension and MIME type, so folder rules are checked on
                // dates, name and user only.
                string extension = !spoDocumentFolder.IsFolder ? StringUtil.GetExtensionSafe(spoDocumentFolder.Name) : string.Empty;
                string mimeType = !spoDocumentFolder.IsFolder ? StringUtil.GetMimeTypeFromExtension(extension) : string.Empty;

                bool checkdocumentrules = CheckDocumentRules(new DocumentFilterModel
                {
                    Created = spoDocumentFolder.Created,
                    Extension = extension,
                    IsFolder = spoDocumentFolder.IsFolder,
                    LastModified = spoDocumentFolder.LastModified,
                    MessageId = GetMessageId(spoDocumentFolder.UniqueId, context.ExportName),
                    MimeType = mimeType,
                    Title = spoDocumentFolder.Name,
                    UserId = context.ExportName
                });

                if (checkdocumentrules) // check document rules regardless of folder of file
                {
                    // Only items that pass the rules get a scan unit, validation and library
                    // counters.
                    UpdateStatisticDataAndWriteReport(library, spoDocumentFolder, context, fileDepth, mimeType);
                }

                if (spoDocumentFolder.IsFolder)
                {
                    // Folders are counted whether or not they pass the rules.
                    _statistics.AddUniqueFolder(spoDocumentFolder.UniqueId);
                    context.UserFoldersCount++;
                    _statistics.Entity.TotalFolderCount++;
                }
                else
                {
                    // Every file is counted in the file totals. Checkout and per-site counts below
                    // only apply to files that pass the rules.
                    _statistics.Entity.TotalFileCount++;
                    _statistics.Entity.TotalFileSize += spoDocumentFolder.FileSize;

                    if (checkdocumentrules)
                    {
                        if (spoDocumentFolder.CheckOutType != CheckOutTypeNone) // None = 2
                        {
                            _statistics.Entity.TotalCheckOutFiles++;
                            context.TotalUserCheckedOutFiles++;
                        }
                        _statistics.AddUniqueFile(spoDocumentFolder.UniqueId, spoDocumentFolder.FileSize);
                        context.UserFilesCount++;
                        context.TotalFileSize += spoDocumentFolder.FileSize;
                    }
                    else // skip file
                    {
                        _statistics.Entity.TotalSkippedFileCount++;
                        // A file that fails the rules still adds to TotalFileCount and
                        // TotalFileSize above.
                        context.TotalSkippedFilesCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are handled per item: the rest of the library keeps being processed.
                AddError(context.ExportName, $"Error processing file for OneDrive {context.ExportName}, possible SHAREPOINT_GET_LISTS_ENTITY_NULL or INCORRECT_PERMISSIONS!", false);
                _logger.Error(ex, "Error processing File. ex={0}", ex.GetFlattenedMessage());
            }
            // Returns false on every path.
            return false;
        }

        private void UpdateStatisticDataAndWriteReport(InternalSharePointList library, InternalSharePointItem spoDocumentFolder, SharePointScanProcessUserContext context, long fileDepth, string mimeType)
        {
            bool sharedExternally = false;

            // Sharing is only checked when file permission reporting is on. Otherwise every unit
            // is reported as not shared externally.
            if (context.ReportOnFilePermissions)
            {
                sharedExternally = CheckExternalSharedExternally(spoDocumentFolder, context);
            }

            ScanItemValidationResult validationResult = GetScanItemValidationResult(library, spoDocumentFolder, context, fileDepth, sharedExternally);

            string parentPath = SharePointPathHelper.GetParentPath(spoDocumentFolder.Folder);

            // Files take their path depth from the parent path and folders from their own path.
            SharePointOneDriveEnvironmentScanUnit unit = new SharePointOneDriveEnvironmentScanUnit(validationResult)
            {
                Inheritance = spoDocumentFolder.HasUniqueRoleAssignments ? "Unique" : "Inheritance",
                Library = library.Title,
                UserId = context.ExportName,
                IsCheckedOut = spoDocumentFolder.CheckOutType != CheckOutTypeNone,
                Id = spoDocumentFolder.UniqueId,
                Name = spoDocumentFolder.Name,
                Owner = String.IsNullOrEmpty(context.ExportName) ? String.Empty : context.ExportName,
                Size = spoDocumentFolder.FileSize,
                ParentId = !string.IsNullOrEmpty(spoDocumentFolder.ParentId) ? spoDocumentFolder.ParentId : String.Empty,
                Path = spoDocumentFolder.Folder,
                MimeType = mimeType,
                SharedExternally = sharedExternally,
                IsFolder = spoDocumentFolder.IsFolder,
                PathDepth = spoDocumentFolder.IsFolder ? ExtractPathDeep(spoDocumentFolder.Folder) : ExtractPathDeep(parentPath),
                DateCreated = spoDocumentFolder.Created,
                DateModified = spoDocumentFolder.LastModified
            };

            if (context.ReportOnFilePermissions)
            {
                // Runs before SaveUnitReport so the permission counts on the unit are saved with
                // it.
                CheckPermissionLevelExceeded(spoDocumentFolder, library, context, unit);
            }

            SaveUnitReport(unit);
            _statistics.Save();

            // Counter names mapped to increments, all applied to the library row in one Increment
            // call at the end.
            var parameters = new Dictionary<string, long>();

            // File totals are only added when AddUniqueFile returns true, which keeps duplicate
            // ids from counting twice.
            if (!spoDocumentFolder.IsFolder && _statistics.AddUniqueFile(spoDocumentFolder.UniqueId, spoDocumentFolder.FileSize))
            {
                parameters.Add("TotalFileCount", 1);
                parameters.Add("TotalFileSize", spoDocumentFolder.FileSize);
            }
            if (spoDocumentFolder.CheckOutType != CheckOutTypeNone) // None = 2
            {
                parameters.Add("TotalCheckOutFiles", 1);
            }
            if (spoDocumentFolder.IsFolder && _statistics.AddUniqueFolder(spoDocumentFolder.UniqueId))
            {
                parameters.Add("TotalFolderCount", 1);
            }
            // Unlike the unique totals above, the per-library folder and file counts go up on
            // every call.
            if (spoDocumentFolder.IsFolder)
            {
                parameters.Add("TotalFolderCountInLibrary", 1);
            }
            else
            {
                parameters.Add("TotalFileCountInLibrary", 1);
                parameters.Add("TotalFileSizeInLibrary", spoDocumentFolder.FileSize);
            }
            if (sharedExternally)
            {
                parameters.Add("TotalExternalLinks", 1);
            }
            _libraryStatisticDbAccess.Increment(new SharePointUserLibraryReport { Id = library.Id.ToString() }, parameters);
        }

        private ScanItemValidationResult GetScanItemValidationResult(InternalSharePointList library, InternalSharePointItem spoDocumentFolder, SharePointScanProcessUserContext context, long fileDepth, bool sharedExternally)
        {
            // Items are only validated for an Exchange destination. Any other destination gets an
            // empty result.
            if (IsExchangeDestination())
            {
                SharePointReportItem item = new SharePointReportItem()
                {
                    ExportUserName = context.ExportName,
                    ImportUserName = context.ImportName,
                    ItemName = spoDocumentFolder.Name,
                    Owner = context.ExportName,
                    Path = spoDocumentFolder.Folder,
                    RootFolder = String.Empty,
                    IsFolder = spoDocumentFolder.IsFolder,
                    ImportType = context.ImportType,
                    Size = spoDocumentFolder.FileSize,
                    Depth = fileDepth,
                    Created = spoDocumentFolder.Created,
                    Updated = spoDocumentFolder.LastModified,
                    Library = library.Title,
                    SharedExternally = sharedExternally
                };
                // The validators from InitValidators, including the external sharing one, check
                // this item.
                return ValidateReportItem(item);
            }
            else
            {
                return new ScanItemValidationResult();
            }
        }
        /// <summary>
        /// Adds the library to the report table (db)
        /// </summary>
        /// <param name="library"></param>
        /// <param name="context"></param>
        /// <param name="totalSiteCollAdmins"></param>
        private void AddLibraryToUserReport(InternalSharePointList library, SharePointScanProcessUserContext context, int totalSiteCollAdmins)
        {
            // Null libraries and libraries with an empty Guid get no row and add nothing to the
            // library counts.
            if (library != null)
            {
                if (library.Id != Guid.Empty)
                {
                    SharePointUserLibraryReport report = new SharePointUserLibraryReport
                    {
                        Id = library.Id.ToString(),
                        UserName = context.ExportName,
                        UserId = context.ExportName,
                        LibraryName = library.Title,
                        Modified = library.Modified,
                        Created = library.Created,
                        VersioningEnabled = library.EnableVersioning,
                        TotalSiteCollectionAdministrators = totalSiteCollAdmins
                    };

                    // The totals only change when Save returns true, so a library whose row is not
                    // saved is left out of the library counts.
                    if (_libraryStatisticDbAccess.Save(report))
                    {
                        _statistics.Entity.TotalLibraryCount += 1;
                        context.TotalUserLibraries += 1;

                        if (library.EnableVersioning)
                        {
                            _statistics.Entity.TotalLibraryCountVersioningEnabled += 1;
                            context.TotalUserLibraryCountVersioningEnabled += 1;
                        }

                        if (library.ItemCount == 0)
                        {
                            _statistics.Entity.TotalLibraryCountEmpty += 1;
                            context.TotalUserLibraryCountEmpty += 1;
                        }

                        // Compared with the local clock. For example, a library last changed 13
                        // months ago counts as not modified for over 12 months.
                        if (library.Modified < DateTime.Now.AddYears(-1))
                        {
                            _statistics.Entity.TotalLibraryCountLastModifiedOver12Months += 1;
                            context.TotalUserLibraryCountLastModifiedOver12Months += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the permissions for fileunit
        /// </summary>
        /// <param name="file"></param>
        /// <param name="library"></param>
        /// <param name="context"></param>
        /// <param name="unit"></param>
        private void CheckPermissionLevelExceeded(InternalSharePointItem file, InternalSharePointList library, SharePointScanProcessUserContext context, SharePointOneDriveEnvironmentScanUnit unit)
        {
            if (file.SharePointRoleAssignment != null)
            {
                foreach (SharePointRoleAssignment sharePointRoleAssignment in file.SharePointRoleAssignment)
                {
                    foreach (SharePointRoleAssignment.RoleDefinition roleDefinition in sharePointRoleAssignment.RoleDefinitionBindings)
                    {
                        // Skipped bindings: the Reader kind for any principal, and the None kind
                        // for SharePoint groups. They add to no counter.
                        if ((sharePointRoleAssignment.Member.PrincipalType == SharePointPrincipalType.SharePointGroup && roleDefinition.RoleTypeKind == SharePointRoleType.None) ||
                            roleDefinition.RoleTypeKind == SharePointRoleType.Reader)
                        {
                            // no reader folder and permission under sharepoint groups, because they are not copied

                            // no actions - when nothing above permission
                        }
                        else
                        {
                            // The numeric role id is cast, so ids outside the six checked levels
                            // are still counted in context.TotalPermissionCount below.
                            RoleDefId roleDefintionId = (RoleDefId)roleDefinition.Id;

                            if (roleDefintionId.Equals(RoleDefId.FullControl))
                            {
                                // Each binding matches at most one level. For example, an Edit
                                // binding adds 1 to the total, 1 to unit.Edit, 1 to the library's
                                // unique permissions counter and 1 to the context.
                                _statistics.Entity.TotalPermissionCount++;
                                unit.FullControl++;
                            }
                            if (roleDefintionId.Equals(RoleDefId.Contribute))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                unit.Contribute++;
                            }
                            if (roleDefintionId.Equals(RoleDefId.Design))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                unit.Design++;
                            }
                            if (roleDefintionId.Equals(RoleDefId.Edit))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                unit.Edit++;
                            }
                            if (roleDefintionId.Equals(RoleDefId.Read))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                unit.Read++;
                            }
                            if (roleDefintionId.Equals(RoleDefId.Viewer))
                            {
                                _statistics.Entity.TotalPermissionCount++;
                                unit.Viewer++;
                            }

                            // Each matching binding adds one increment, so an item with two such
                            // bindings adds 2 to the library counter.
                            if (_permissionLevelsWhichChecksFolderInheritance.Contains((RoleDefId)roleDefinition.Id))
                            {
                                // increase contain unique permissions counter
                                _libraryStatisticDbAccess.Increment(new SharePointUserLibraryReport { Id = library.Id.ToString() }, "TotalItemsWithUniquePermissionsCount");
                            }

                            // The context counts every binding that is not skipped, while the
                            // overall statistics only count the six known levels.
                            context.TotalPermissionCount += 1;
                        }

                    }
                }
            }
        }

        void IEnvironmentScanner.CleanUp()
        {
            // The explicit interface method simply forwards to the base cleanup.
            base.CleanUp();
        }
        #endregion private
    }
}
