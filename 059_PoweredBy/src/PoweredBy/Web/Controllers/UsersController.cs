/*
 * Serves the web API that lists, filters, pages, edits, imports, exports and batches the migration
 * items of the current configuration. Reads go through GetConfigurationMigrationItemsFromCache,
 * which keeps the mapped item list in the cache provider for an hour under a key built from the
 * configuration id. The actions that add, update, delete, retype, reprioritize or import items
 * clear that key afterwards, so the next read reloads from the user manager. Source imports,
 * import-state checks and history clearing go to the tools service over gRPC through the service
 * caller, and while an import runs the list reads return an empty list. Most actions catch their
 * exceptions, log and audit them, and return an error response instead of throwing.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services.Models;
using mireza.Common;
using mireza.Migration.Core;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Extensions;
using PoweredBy.Common.Models;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.EmailNotifications;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Domain.Utils;
using PoweredBy.Localization;
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Notifications;
using PoweredBy.Web.Models.Users;
using PoweredBy.Web.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Status = MelveVia.Grpc.Common.Models.Status;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Requires an authenticated caller for the whole controller; the request-handling methods
    /// below add AuthorizeAction with configuration access on top of this.
    /// </summary>
    [Authorize]
    [ConfigurationExists(false)]
    public class UsersController : BaseApiController
    {
        /// <summary>
        /// One static logger is shared by every instance of the controller and is named after the
        /// class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(UsersController));

        private readonly IUserManager _userManager;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IConfigurationRepository _configurationRepository;
        /// <summary>
        /// Maps a lower-cased UserModel property name to its key selector for sorting in GetUsers.
        /// The keys come from nameof(...).ToLower(), so a client column of "ImportName" or
        /// "importname" resolves to the same entry. Calendar and Notes have no entry, so sorting on
        /// them falls back to ImportName like any other unknown column.
        /// </summary>
        private readonly Dictionary<string, Func<UserModel, object>> _sortFunctions;
        /// <summary>
        /// gRPC client for the tools service, built once in the constructor; each call to it is
        /// wrapped in _serviceCaller.SendMessage.
        /// </summary>
        private readonly IToolsService _toolsService;
        private readonly IServiceCaller _serviceCaller;
        /// <summary>
        /// Holds the per-configuration list of mapped UserModel items between requests; see
        /// GetConfigurationMigrationItemsFromCache.
        /// </summary>
        private readonly ICacheProvider _cacheProvider;
        private readonly IEmailNotificationsManager _emailNotificationsManager;

        /// <summary>
        /// Rejects a null userManager, cacheProvider, serviceCaller, emailNotificationManager or
        /// grpcClientsFactory with ArgumentNullException, then builds the tools client and the sort
        /// table.
        /// </summary>
        public UsersController(IUserManager userManager,
                               ICommonWebDependencies dependencies,
                               IGrpcClientsFactory grpcClientsFactory,
                               ICacheProvider cacheProvider,
                               IServiceCaller serviceCaller,
                               PoweredBy.DataAccess.Repositories.Interfaces.IConfigurationRepository configurationRepository,
                               IEmailNotificationsManager emailNotificationManager) : base(dependencies)
        {
            if (userManager == null)
            {
                throw new ArgumentNullException(nameof(userManager));
            }
            if (cacheProvider == null)
            {
                throw new ArgumentNullException(nameof(cacheProvider));
            }
            if (serviceCaller == null)
            {
                throw new ArgumentNullException(nameof(serviceCaller));
            }
            if (emailNotificationManager == null)
            {
                throw new ArgumentNullException(nameof(emailNotificationManager));
            }
            if (grpcClientsFactory == null)
            {
                throw new ArgumentNullException(nameof(grpcClientsFactory));
            }

            // The factory is used only here; the controller keeps the built client, not the
            // factory.
            _toolsService = grpcClientsFactory.BuildToolsClientService();
            _userManager = userManager;
            _configurationProvider = dependencies.ConfigurationProvider;
            _cacheProvider = cacheProvider;
            _serviceCaller = serviceCaller;
            _configurationRepository = configurationRepository;
            _emailNotificationsManager = emailNotificationManager;
            _sortFunctions = new Dictionary<string, Func<UserModel, object>>
            {
                { nameof(UserModel.Migrate).ToLower(), (e) => e.Migrate },
                { nameof(UserModel.IsPriority).ToLower(), (e) => e.IsPriority },
                { nameof(UserModel.Name).ToLower(), (e) => e.Name },
                { nameof(UserModel.Description).ToLower(), (e) => e.Description },
                { nameof(UserModel.ExportName).ToLower(), (e) => e.ExportName },
                { nameof(UserModel.ImportName).ToLower(), (e) => e.ImportName },
                { nameof(UserModel.Password).ToLower(), (e) => e.Password },
                { nameof(UserModel.DocumentsPath).ToLower(), (e) => e.DocumentsPath },
                { nameof(UserModel.DocumentsDestinationPath).ToLower(), (e) => e.DocumentsDestinationPath },
                { nameof(UserModel.ArchivePath).ToLower(), (e) => e.ArchivePath },
                { nameof(UserModel.Mail).ToLower(), (e) => e.Mail },
                { nameof(UserModel.Contacts).ToLower(), (e) => e.Contacts },
                { nameof(UserModel.Tasks).ToLower(), (e) => e.Tasks },
                { nameof(UserModel.Drive).ToLower(), (e) => e.Drive },
                { nameof(UserModel.Sites).ToLower(), (e) => e.Sites },
                { nameof(UserModel.SendEmailOnComplete).ToLower(), (e) => e.SendEmailOnComplete },
                { nameof(UserModel.Channels).ToLower(), (e) => e.Channels }
            };
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult<bool> CheckIsImportUsersFromSourceInProgress()
        {
            NotificationActionResult<bool> result;
            try
            {
                bool inProgress = false;
                // A failed status from the tools service leaves inProgress false and still yields
                // a success response; only exceptions raised by the call reach the catch blocks.
                ActionResult<ImportMigrationItemsState> grpcResult = _serviceCaller.SendMessage(() => CheckServerImportState());
                if (grpcResult.Status.Success)
                {
                    inProgress = grpcResult.Value == ImportMigrationItemsState.RunningState; // the state the tools service sets while an import runs (ToolsService.RunImportMigrationItems)
                }
                result = CreateSuccessResponse(inProgress);
            }
            catch (ServiceCommunicationException ex)
            {
                // Communication failures map to ServiceCommunicationErrorMessageKey, while other
                // exceptions map to ServerErrorMessageKey; both are audited under the same key.
                Logger.Error(ex, "CheckIsImportUsersFromSourceInProgress ServiceCommunicationException error");
                Dependencies.AuditManager
                            .AuditError("Audit_Error_Check_Server_Import_State", ex);
                result = CreateErrorResponse<bool>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_Check_Server_Import_State", ex);
                result = CreateErrorResponse<bool>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return result;
        }

        /// <summary>
        /// Returns one page of items for the grid. The pipeline is: read the in-progress flag, load
        /// the list (from the cache when possible), sort, count, filter with SearchUsers, fix up
        /// PageStart, cut the page, and wrap the result with both the filtered and the unfiltered
        /// totals.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult<MigrationUsersModel> GetUsers(UserSearchModel searchModel)
        {
            try
            {
                // Calls the action method directly and reads only Value. The flag both empties the
                // list (see GetConfigurationMigrationItemsFromCache) and is returned as
                // ImportItemsInProgress.
                bool isImportUsersFromSourceInProgress = CheckIsImportUsersFromSourceInProgress().Value;
                List<UserModel> allUsers = GetConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId, isImportUsersFromSourceInProgress);

                // Sorting runs on the full list before filtering and paging, so page boundaries
                // follow the sorted order. SortingDirection must be exactly "asc" for ascending,
                // because string == is case-sensitive; any other value, including "ASC" or null,
                // sorts descending.
                if (!string.IsNullOrEmpty(searchModel.SortingColumn))
                {
                    var sortingColumn = searchModel.SortingColumn?.ToLower();
                    var sortFunc = _sortFunctions.ContainsKey(sortingColumn) ? _sortFunctions[sortingColumn] : e => e.ImportName;
                    allUsers = (searchModel.SortingDirection == "asc" ? allUsers.OrderBy(sortFunc) : allUsers.OrderByDescending(sortFunc)).ToList();
                }

                // Filtering and paging work on defaultUserList, while DistributionListItems below
                // is still taken from allUsers.
                var defaultUserList = new List<UserModel>();
                allUsers.CopyItemsTo(defaultUserList);

                // Counted over the whole list before any search filter, so TotalMigrateItems does
                // not change when the user filters; on an empty list it stays 0.
                int totalMigrateItemsCount = 0;
                if (allUsers.Count > 0)
                {
                    totalMigrateItemsCount = defaultUserList.FindAll(e => e.Migrate).Count();
                }
                // totalRecords is the unfiltered count and totalDisplayRecords the count after
                // SearchUsers; both are taken before the page is cut.
                int totalRecords = defaultUserList.Count;
                var filteredUsers = SearchUsers(defaultUserList, searchModel);
                int totalDisplayRecords = filteredUsers.Count;

                // A start that is not a multiple of the page length, or that lies past the end,
                // goes back to the first page. Example with length 10 and 23 filtered items: start
                // 25 resets (25 % 10 = 5), start 30 resets (30 > 23), and start 20 is kept.
                if ((searchModel.PageStart != 0 && searchModel.PageStart % searchModel.PageLength != 0) ||
                    searchModel.PageStart > filteredUsers.Count)
                {
                    searchModel.PageStart = 0;
                }

                if (filteredUsers.Count > 0)
                {
                    // The last page is shortened to what remains. Example: start 20, length 10, 23
                    // items gives 20 + 10 >= 23, so GetRange(20, 3). Start 23 on 23 items is not
                    // reset above and gives GetRange(23, 0), an empty page.
                    if (searchModel.PageStart + searchModel.PageLength >= filteredUsers.Count)
                    {
                        filteredUsers = filteredUsers.ToList()
                            .GetRange(searchModel.PageStart, filteredUsers.Count() - searchModel.PageStart);
                    }
                    else
                    {
                        filteredUsers = filteredUsers.ToList().GetRange(searchModel.PageStart, searchModel.PageLength);
                    }
                }

                // DistributionListItems lists the ids of every distribution-list item in the
                // unfiltered list, whatever the search or the page.
                var result = new MigrationUsersModel
                {
                    ImportItemsInProgress = isImportUsersFromSourceInProgress,
                    Echo = searchModel.Echo,
                    Users = filteredUsers,
                    DistributionListItems = allUsers.FindAll(e => e.ExportType == UserType.DistributionList).Select(e => e.Id).ToList(),
                    TotalRecords = totalRecords,
                    TotalDisplayRecords = totalDisplayRecords,
                    TotalMigrateItems = totalMigrateItemsCount
                };

                return CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                // Any exception here, not only a communication failure, answers with
                // ServiceCommunicationErrorMessageKey.
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Get_Users", ex);

                return CreateErrorResponse<MigrationUsersModel>(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
        }

        /// <summary>
        /// Applies each criterion the search model sets, one after another, so all of them must
        /// match; a null or empty criterion is skipped. The text search is a case-insensitive
        /// substring test on ExportName or ImportName, so "ann" matches an item exported as
        /// "Joanne".
        /// </summary>
        private List<UserModel> SearchUsers(List<UserModel> users, UserSearchModel searchModel)
        {
            if (!string.IsNullOrEmpty(searchModel.SearchText))
            {
                users = users.FindAll(e => e.ExportName.IndexOf(searchModel.SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                           e.ImportName.IndexOf(searchModel.SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // Type, migrate and priority criteria go through SearchUsersExtended, which
            // GetAllUserIdsFromFilters also uses on its own.
            users = SearchUsersExtended(users, searchModel);

            if (searchModel.Mail.HasValue)
            {
                users = users.FindAll(e => e.Mail == searchModel.Mail);
            }
            if (searchModel.Contacts.HasValue)
            {
                users = users.FindAll(e => e.Contacts == searchModel.Contacts);
            }
            if (searchModel.Tasks.HasValue)
            {
                users = users.FindAll(e => e.Tasks == searchModel.Tasks);
            }
            if (searchModel.Drive.HasValue)
            {
                users = users.FindAll(e => e.Drive == searchModel.Drive);
            }
            if (searchModel.Sites.HasValue)
            {
                users = users.FindAll(e => e.Sites == searchModel.Sites);
            }
            if (searchModel.Calendar.HasValue)
            {
                users = users.FindAll(e => e.Calendar == searchModel.Calendar);
            }
            if (searchModel.Notes.HasValue)
            {
                users = users.FindAll(e => e.Notes == searchModel.Notes);
            }
            if (searchModel.Channels.HasValue)
            {
                users = users.FindAll(e => e.Channels == searchModel.Channels);
            }
            // SendEmailOnComplete is compared through .Value; the other checks compare a bool with
            // a nullable bool, which the lifted == treats the same way once HasValue has been
            // checked.
            if (searchModel.SendEmailOnComplete.HasValue)
            {
                users = users.FindAll(e => e.SendEmailOnComplete == searchModel.SendEmailOnComplete.Value);
            }

            return users;
        }

        /// <summary>
        /// Filters by the type lists and the migrate and priority flags of any IUserTypeSettings,
        /// which lets both UserSearchModel and UserFilterModel use it. A type list that HasElements
        /// rejects applies no filter. Otherwise an item is kept when its type is in the list:
        /// ExportUserTypes of [User, Resource] keeps both kinds and drops every other type.
        /// </summary>
        private List<UserModel> SearchUsersExtended(List<UserModel> users, IUserTypeSettings searchModel)
        {
            if (CollectionHelpers.HasElements(searchModel.ExportUserTypes))
            {
                users = users.FindAll(e => searchModel.ExportUserTypes.Contains(e.ExportType));
            }
            if (CollectionHelpers.HasElements(searchModel.ImportUserTypes))
            {
                users = users.FindAll(e => searchModel.ImportUserTypes.Contains(e.ImportType));
            }
            if (searchModel.Migrate.HasValue)
            {
                users = users.FindAll(e => e.Migrate == searchModel.Migrate.Value);
            }
            if (searchModel.Priority.HasValue)
            {
                users = users.FindAll(e => e.IsPriority == searchModel.Priority.Value);
            }
            return users;
        }

        /// <summary>
        /// Builds a default, unsaved item for the given platforms and types. Id is -1 and Migrate
        /// is true, and each content flag comes from the default field configuration. A column
        /// missing from that set gets false, because FirstOrDefault over key/value pairs returns a
        /// default pair whose bool Value is false. Used for the new-item dialog and to derive the
        /// flags in DoMigrationTypeChange.
        /// </summary>
        private UserModel GetNewMigrationModel(MigrationPlatformExport currentSource, MigrationPlatformImport currentDestination, UserType exportType, UserType importType)
        {
            var configuration = _configurationProvider.Configuration;
            // Duplicates are allowed only when the destination is
            // MigrationPlatformImport.Office365 and SharePointOnlineMigrationApi is set; the flag
            // feeds the field configuration.
            var duplicateAllowed = currentDestination == MigrationPlatformImport.Office365 && _configurationProvider.Configuration.SharePointOnlineMigrationApi;
            // The recoverable items option is taken as none for the default columns, without
            // changing the shared configuration object, so the defaults never include recoverable
            // items.
            var recoverableItems = RecoverableItemsMigration.None;
            var defaultColumnSet = MigrationItemPropertiesConfiguration.GetFieldsConfiguration(currentSource,
                                                                                               currentDestination,
                                                                                               exportType,
                                                                                               importType,
                                                                                               recoverableItems,
                                                                                               duplicateAllowed);

            // The column defaults above were computed from the import type as passed in; only the
            // returned model carries the mapped import type.
            importType = MigrationItemPropertiesConfiguration.MapImportTypeNoneDefault(currentSource, currentDestination, exportType, importType);
            // A fresh InternalId is created on each call, so two defaults built from the same
            // arguments still differ.
            var user = new UserModel
            {
                Id = -1,
                Migrate = true,
                Calendar = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Calendar).Value,
                Contacts = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Contacts).Value,
                Drive = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Drive).Value,
                Mail = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Mail).Value,
                Sites = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Sites).Value,
                Tasks = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Tasks).Value,
                Notes = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Notes).Value,
                Channels = defaultColumnSet.FirstOrDefault(e => e.Key == MigrationItemColumnName.Channels).Value,
                ExportType = exportType,
                ImportType = importType,
                InternalId = Guid.NewGuid().ToString()
            };
            return user;
        }

        /// <summary>
        /// While an import runs, this drops the cached entry and returns an empty list, so a list
        /// read before the import is not served once it finishes.
        /// </summary>
        private List<UserModel> GetConfigurationMigrationItemsFromCache(Guid configurationId, bool isImportUsersFromSourceInProgress)
        {
            if (isImportUsersFromSourceInProgress)
            {
                DeleteConfigurationMigrationItemsFromCache(configurationId);
                return new List<UserModel>();
            }
            // The key text must stay identical to the one in
            // DeleteConfigurationMigrationItemsFromCache, spelling included, or the writes below
            // would no longer clear what is read here.
            var cacheKey = $"ConfigutationMigrationItems.{configurationId}";
            List<UserModel> result = _cacheProvider.Get<List<UserModel>>(cacheKey);
            // An empty cached list counts as a miss, so a configuration with no items reloads from
            // the user manager on every call.
            if (result == null || result.Count == 0)
            {
                List<MigrationItem> resolvedUsers = _userManager.GetConfigurationMigrationItems();
                result = _dependencies.Mapper.Map<List<UserModel>>(resolvedUsers);
            }
            // The entry is re-added even after a cache hit, which moves its expiry to 60 minutes
            // from the current read; an entry read at least once an hour therefore stays. Empty
            // results are never cached.
            if (result != null && result.Count > 0)
            {
                DateTime expiresAt = DateTime.Now.AddMinutes(60);
                _cacheProvider.Add(cacheKey, result, expiresAt);
            }
            return result;
        }

        private void DeleteConfigurationMigrationItemsFromCache(Guid configurationId)
        {
            // Called after each write that changes the items of the configuration, so the next
            // GetUsers rebuilds the list.
            var cacheKey = $"ConfigutationMigrationItems.{configurationId}";
            _cacheProvider.Remove(cacheKey);
        }

        /// <summary>
        /// Adds one item after two duplicate checks and a field validation. Each check that fails
        /// returns a failed status with a localized warning and stores nothing.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Add_New_User_Action")]
        public NotificationActionResult AddUser([FromBody] UserModel user)
        {
            try
            {
                NotificationMessage warning = null;

                // Loads from the user manager, not from the cache, so the duplicate check sees
                // what is stored right now.
                List<MigrationItem> users = _userManager.GetConfigurationMigrationItems(Dependencies.UserInfoProvider.ConfigurationId);
                // The import name match is case-insensitive. When IsMultipleSourceAllowed is set,
                // a duplicate name passes, and the else-if email-name check is skipped as well,
                // because the first condition already matched.
                if (users.Any(e => string.Equals(e.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase)))
                {
                    if (!_configurationProvider.Configuration.IsMultipleSourceAllowed)
                    {
                        warning = NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Exists", user.ImportName);
                    }
                }
                else if (_configurationProvider.Configuration.TeamsDirectMigration && user.ExportType == UserType.MicrosoftTeam && user.ImportType == UserType.MicrosoftTeam
                         && users.Any(e => string.Equals(StringUtil.GetEmailNamePart(e.ImportName), StringUtil.GetEmailNamePart(user.ImportName), StringComparison.OrdinalIgnoreCase)))
                {
                    // Reached only with TeamsDirectMigration set and both types MicrosoftTeam, and
                    // only when no item has the same full import name; the match compares the
                    // GetEmailNamePart results case-insensitively.
                    warning = NotificationMessage.Create("Notification_Flashbar_Info_Message_Resource_With_Same_email_name_Exists", user.ImportName);
                }

                if (warning != null)
                {
                    return new NotificationActionResult
                    {
                        Status = new Status(false, warning.Localize(Dependencies.LocalizationProvider))
                    };
                }

                // Set before mapping because it becomes the NodeId; any InternalId sent by the
                // client is replaced.
                user.InternalId = Guid.NewGuid().ToString();
                UserConfiguration userConfig = MapUserConfiguration(_configurationProvider.Configuration, user);
                // Validation runs on the mapped configuration, and the names of the invalid fields
                // are put into the warning text.
                if (userConfig.AreStringFieldValuesInvalid(out var invalidFields))
                {
                    warning = NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Invalid_Data", user.ImportName, invalidFields);
                    return new NotificationActionResult
                    {
                        Status = new Status(false, warning.Localize(Dependencies.LocalizationProvider))
                    };
                }

                _userManager.Add(userConfig); // user.SendEmailOnComplete: no column keeps it in this schema (051 sql)
                // The cache is cleared only after the add has gone through; if Add throws, the
                // cached list stays as it was.
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                var result = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_CSV_Import_User"),
                                                             NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Created", user.ImportName, Dependencies.ConfigurationProvider.CurrentConfigurationName));
                return CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Add_User_Action", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Same checks as AddUser, except that items with the same Id as the incoming one are
        /// excluded, so saving an item under its own name is not a duplicate.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Update_User_Action")]
        public NotificationActionResult UpdateUser([FromBody] UserModel user)
        {
            try
            {
                NotificationMessage warning = null;

                List<MigrationItem> users = _userManager.GetConfigurationMigrationItems(Dependencies.UserInfoProvider.ConfigurationId);
                if (users.Any(e => string.Equals(e.ImportName, user.ImportName, StringComparison.OrdinalIgnoreCase) && user.Id != e.Id))
                {
                    if (!_configurationProvider.Configuration.IsMultipleSourceAllowed)
                    {
                        warning = NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Exists", user.ImportName);
                    }
                    // This return sits inside the duplicate branch, so with multiple sources
                    // allowed the update goes on to mapping.
                    if (warning != null)
                    {
                        return new NotificationActionResult
                        {
                            Status = new Status(false, warning.Localize(Dependencies.LocalizationProvider))
                        };
                    }
                }
                else if (_configurationProvider.Configuration.TeamsDirectMigration && user.ExportType == UserType.MicrosoftTeam && user.ImportType == UserType.MicrosoftTeam
                         && users.Any(e => string.Equals(StringUtil.GetEmailNamePart(e.ImportName), StringUtil.GetEmailNamePart(user.ImportName), StringComparison.OrdinalIgnoreCase) && user.Id != e.Id))
                {
                    warning = NotificationMessage.Create("Notification_Flashbar_Info_Message_Resource_With_Same_email_name_Exists", user.ImportName);
                    return new NotificationActionResult
                    {
                        Status = new Status(false, warning.Localize(Dependencies.LocalizationProvider))
                    };
                }

                UserConfiguration userConfig = MapUserConfiguration(_configurationProvider.Configuration, user);
                // The configuration is loaded only to pick the notification text below.
                var config = _configurationRepository.GetById(Dependencies.UserInfoProvider.ConfigurationId);
                if (userConfig.AreStringFieldValuesInvalid(out var invalidFields))
                {
                    warning = NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Invalid_Data", user.ImportName, invalidFields);
                    return new NotificationActionResult
                    {
                        Status = new Status(false, warning.Localize(Dependencies.LocalizationProvider))
                    };
                }
                _userManager.Update(userConfig); // user.SendEmailOnComplete: no column keeps it in this schema (051 sql)
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);
                INotification publishNotification = null;
                // A configuration with a source connection gets the source-item message; otherwise
                // the user-updated message is used.
                if (config.SourceConnectionId != null)
                {
                    publishNotification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_Source_Item_Update"),
                        NotificationMessage.Create("Notification_Flashbar_Info_Message_Source_Item_Updated", user.ImportName, Dependencies.ConfigurationProvider.CurrentConfigurationName));
                }
                else
                {
                    publishNotification = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_Source_Item_Update"),
                        NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Updated", user.ImportName, Dependencies.ConfigurationProvider.CurrentConfigurationName));
                }
                return CreateSuccessResponse(publishNotification);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Update_User_Action", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Converts the grid model into the stored user configuration. For an item exported as
        /// UserType.User with a null or empty password, a password is generated with 10 passed to
        /// the generator and written back onto the model as well. Some fields are renamed on the
        /// way: Name goes to GivenName, Description to FamilyName, Drive to ProcessDocuments and
        /// Migrate to ProcessUser. ObjectRef fills both ObjectRef and ImportObjectRef.
        /// </summary>
        public static UserConfiguration MapUserConfiguration(Configuration configuration, UserModel model)
        {
            if (model.ExportType == UserType.User && string.IsNullOrEmpty(model.Password))
            {
                //generate new password for new user if it is not specified
                model.Password = PasswordGenerator.Generate(10);
            }
            return new UserConfiguration(configuration)
            {
                NodeId = model.InternalId,
                ExportObjectType = model.ExportType,
                ObjectType = model.ImportType,
                ExportName = model.ExportName,
                ImportName = model.ImportName,
                Password = model.Password,
                GivenName = model.Name,
                FamilyName = model.Description,
                DocumentsPath = model.DocumentsPath,
                DocumentsDestinationPath = model.DocumentsDestinationPath,
                ArchivePath = model.ArchivePath,
                ProcessCalendar = model.Calendar,
                ProcessContacts = model.Contacts,
                ProcessMail = model.Mail,
                ProcessSites = model.Sites,
                ProcessTasks = model.Tasks,
                ProcessDocuments = model.Drive,
                ProcessUser = model.Migrate,
                IsPriority = model.IsPriority,
                ProcessNotes = model.Notes,
                ObjectRef = model.ObjectRef,
                ImportObjectRef = model.ObjectRef,
                ProcessChannels = model.Channels
            };
        }

        /// <summary>
        /// Deletes the given item ids from the current configuration. The notification is published
        /// before the delete, then the cache is cleared.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Delete_Users_Action")]
        public NotificationActionResult DeleteUsers([FromBody] List<int> ids)
        {
            try
            {
                var result = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_Source_Item_Delete"),
                    NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Deleted", Dependencies.ConfigurationProvider.CurrentConfigurationName));
                _userManager.Delete(Dependencies.UserInfoProvider.ConfigurationId, ids);
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                return CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Delete_Users_Action", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Sets the migrate flag on the given ids, then returns the new total of items marked for
        /// migration, read from GetSummaryInfo rather than from the cleared cache.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_User_Flag_Change_Action")]
        public NotificationActionResult<int> MigratePropertyChange([FromBody] MigrationChangeModel parameters)
        {
            try
            {
                _userManager.MigratePropertyChange(parameters.Ids, parameters.Migrate);
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                int totalMigrateItemsCount = _userManager.GetSummaryInfo(Dependencies.UserInfoProvider.ConfigurationId).MigrateCount;
                return CreateSuccessResponse(totalMigrateItemsCount);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Change_Users_Flag_Action", ex);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Passes the ids, the flag and parameters.Type to the user manager for the current
        /// configuration, then returns the fresh migrate total as MigratePropertyChange does.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult<int> MigrateItemPropertyChange([FromBody] MigrationItemChangeModel parameters)
        {
            try
            {
                _userManager.MigrateItemPropertyChange(Dependencies.UserInfoProvider.ConfigurationId, parameters.Ids, parameters.Migrate, parameters.Type);
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                int totalMigrateItemsCount = _userManager.GetSummaryInfo(Dependencies.UserInfoProvider.ConfigurationId).MigrateCount;
                return CreateSuccessResponse(totalMigrateItemsCount);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Change_Users_Item_Flag_Action", ex);

                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Changes the import type of the selected items through DoMigrationTypeChange, clears the
        /// cache and publishes a notification.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Change_User_Migration_Type_Action")]
        public NotificationActionResult MigrationTypeChange([FromBody] ImportTypeChangeModel model)
        {
            try
            {
                DoMigrationTypeChange(model);
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                var result = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_Source_Item_Type_Change"),
                    NotificationMessage.Create("Notification_Flashbar_Info_Message_User_Migration_Type_Changed", Dependencies.ConfigurationProvider.CurrentConfigurationName));
                return CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Change_User_Migration_Type_Action", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Sets the priority flag of a single item. The complex parameter has no attribute, and Web
        /// API binds complex types from the body by default. Success carries no payload.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult ItemPriorityChange(UserPriorityChangeModel model)
        {
            try
            {
                _userManager.SetPriority(Dependencies.UserInfoProvider.ConfigurationId, model.Id, model.IsPriority);
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);
                return CreateSuccessResponse();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Change_User_Migration_Priority_Action", ex);

                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Gives the selected items a new import type and resets their content flags to the
        /// defaults of that type. The defaults depend on the export type too, so items are grouped
        /// by export type and each group gets its own flags.
        /// </summary>
        private void DoMigrationTypeChange(ImportTypeChangeModel model)
        {
            MigrationItemFlags flags;
            var users = _userManager.GetConfigurationMigrationItems(_dependencies.ConfigurationProvider.CurrentConfigurationId);
            var currentSource = _configurationProvider.Configuration.MigrationPlatform;
            var currentDestination = _configurationProvider.Configuration.MigrationPlatformImport;
            // Ids not found in the configuration drop out. Example: ids [3, 5, 9] where 3 and 9
            // are User and 5 is Resource give two groups, User -> [3, 9] and Resource -> [5], and
            // so two MigrationTypeChange calls.
            foreach (var exportTypeGroup in model.Ids.Select(e => users.FirstOrDefault(item => item.Id == e))
                                                               .Where(e => e != null)
                                                               .GroupBy(item => item.ExportType, item => item.Id))
            {
                var newModel = GetNewMigrationModel(currentSource, currentDestination, exportTypeGroup.Key, model.ImportType);
                // Reset for each group; only the seven flags below are set from the default model,
                // and Channels is not among them.
                flags = 0;
                if (newModel.Mail)
                {
                    flags |= MigrationItemFlags.Mail;
                }
                if (newModel.Calendar)
                {
                    flags |= MigrationItemFlags.Calendar;
                }

                if (newModel.Contacts)
                {
                    flags |= MigrationItemFlags.Contacts;
                }
                if (newModel.Drive)
                {
                    flags |= MigrationItemFlags.Drive;
                }
                if (newModel.Notes)
                {
                    flags |= MigrationItemFlags.Notes;
                }
                if (newModel.Sites)
                {
                    flags |= MigrationItemFlags.Sites;
                }
                if (newModel.Tasks)
                {
                    flags |= MigrationItemFlags.Tasks;
                }
                _userManager.MigrationTypeChange(_dependencies.ConfigurationProvider.CurrentConfigurationId, exportTypeGroup.ToList(), model.ImportType, flags);
            }
        }

        /// <summary>
        /// Starts an import of items from the source platform on the tools service; overwrite is
        /// sent as the full-import flag.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Import_Users_Source_Action")]
        public NotificationActionResult ImportUsersFromSource(bool overwrite)
        {
            bool fullImport = overwrite;
            NotificationActionResult result;
            try
            {
                // For a platform that IsImportAvailable rejects, this answers with a warning
                // notification and an error response and never contacts the tools service.
                if (!IsImportAvailable(_dependencies.ConfigurationProvider.Configuration.MigrationPlatform))
                {
                    Logger.Warn("ImportUsersFromSource: Import from source is unavailable.");
                    INotification notification = _dependencies.NotificationManager.CreateBuilder(_dependencies.UserInfoProvider)
                                                              .Create(NotificationMessage.Create("Notification_Error_Import_Unavailable"),
                                                                      NotificationMessage.Create("Notification_Flashbar_Error_Message_Import_From_Source_Is_Unavailable"),
                                                                      MetaType.None, NotificationLevel.Warning, NotificationType.Information);
                    result = CreateErrorResponse(notification);
                    return result;
                }
                // The request is built inside the lambda, so building it also happens within the
                // service caller's SendMessage.
                ActionResult<ImportMigrationItemsState> grpcResult = _serviceCaller.SendMessage(() =>
                {

                    var request = MigrationRequestHelper.BuildImportMigrationItemsFromSourceRequest(Dependencies.UserContext, Dependencies.UserInfoProvider.ConfigurationId, fullImport);
                    return _toolsService.RunImportMigrationItems(request);
                });
                // The cache is cleared whether or not the tools service accepted the request; from
                // then on, reads return empty while the import state is running.
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                // The started notification is published before the status check below.
                var infoMessage = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_Source_Item_Import"),
                                                  NotificationMessage.Create("Notification_Flashbar_Info_Message_Source_Item_Import_Started", Dependencies.ConfigurationProvider.CurrentConfigurationName));
                // A failed status is logged with its message and answered with the source-import
                // error key, not the generic server message.
                if (!grpcResult.Status.Success)
                {
                    Logger.Error(grpcResult.Status.Message);
                    result = CreateErrorResponse(ServerErrorTitleKey, "Notification_Flashbar_CSV_Source_Import_Exception");
                    return result;
                }
                result = CreateSuccessResponse(infoMessage);
            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, "ImportUsersFromSource ServiceCommunicationException error");
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Import_Users_Source_Action", ex);

                result = CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Import_Users_Source_Action", ex);
                result = CreateErrorResponse(ServerErrorTitleKey, "Notification_Flashbar_CSV_Source_Import_Exception");
            }
            return result;
        }

        /// <summary>
        /// Checks whether any configuration in the project has the given name, compared
        /// case-insensitively; CreateBatchConfiguration passes the new configuration name here.
        /// </summary>
        private bool ConfigurationContainsUserWithName(Guid projectId, string userName)
        {
            var configs = _configurationRepository.GetConfigurationsByProjectId(projectId, false);
            return configs.Any(e => string.Compare(e.Name, userName, StringComparison.OrdinalIgnoreCase) == 0);
        }
        /// <summary>
        /// Copies the selected items into a new batch configuration in the same project, rewrites
        /// its configuration text for the new id, copies the configuration files across and returns
        /// the new id.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Create_Batch_Configuration_Action")]
        public NotificationActionResult<Guid> CreateBatchConfiguration([FromBody] BatchCreateModel model)
        {
            Guid newConfigId;
            ConfigurationEntry existingConfiguraton;
            NotificationActionResult<Guid> result;
            try
            {
                existingConfiguraton = _configurationRepository.GetById(Dependencies.UserInfoProvider.ConfigurationId);
                // A missing current configuration throws here and ends in the generic error
                // response from the catch block.
                if (existingConfiguraton == null)
                {
                    throw new InvalidOperationException("Configuration cannot be null");
                }
                // A name already used in the project returns a warning response before anything is
                // copied.
                if (ConfigurationContainsUserWithName(existingConfiguraton.ProjectId, model.ConfigurationName))
                {
                    var warningMessage = PublishUserWarningNotification(NotificationMessage.Create("Notification_Error_Configuration_Name_Exist"),
                        NotificationMessage.Create("Notification_Flashbar_Info_Message_Configuration_Already_Exists", model.ConfigurationName));
                    result = CreateErrorResponse<Guid>(warningMessage);
                    return result;
                }
                newConfigId = _configurationRepository.CopyMigrationItemsToNewBatchConfiguration(
                    Dependencies.UserInfoProvider.ConfigurationId,
                    model.Ids,
                    model.ConfigurationName,
                    (int)model.BatchConfigurationType,
                    Dependencies.UserInfoProvider.CurrentUser.UserId,
                    model.Tags);

                // The copied text is decrypted with the source configuration id string and
                // encrypted again with the new id string, so the stored text matches the id of the
                // configuration that holds it.
                string configurationText = ConfigurationUtils.EncryptConfigurationString(ConfigurationUtils.DecryptConfigurationString(_configurationRepository.GetById(newConfigId).Configuration, Dependencies.UserInfoProvider.ConfigurationId.ToString()), newConfigId.ToString());

                _configurationRepository.UpdateConfigurationData(newConfigId, configurationText, Dependencies.UserInfoProvider.CurrentUser.UserId);

                // Each file of the source configuration is inserted again under the new
                // configuration id with the same name and data.
                foreach (var file in _dependencies.ConfigurationFileRepository.GetConfigurationFiles(existingConfiguraton.Id))
                {
                    _dependencies.ConfigurationFileRepository.Insert(new ConfigurationFile { ConfigurationId = newConfigId, Data = file.Data, Name = file.Name }, _dependencies.UserInfoProvider.CurrentUser.UserId, true);
                }

                var information = PublishUserInfoNotification(NotificationMessage.Create("Notification_Flashbar_Configuration_Created"),
                                  NotificationMessage.Create("Notification_Flashbar_Info_Message_New_Configuration_Created", model.ConfigurationName));
                // Clears the cache of the source configuration; the new configuration has no entry
                // yet.
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);

                result = CreateSuccessResponse(newConfigId, information);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Create_Configuration_Action", ex);

                result = CreateErrorResponse<Guid>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return result;
        }

        /// <summary>
        /// Returns false only for FileSystem and the numeric value 35, and true for every other
        /// source platform.
        /// </summary>
        public static bool IsImportAvailable(MigrationPlatformExport sourcePlatform)
        {
            return !new List<MigrationPlatformExport>
                {
                    // HtmlDocuments, Map, Sharefile, Nextcloud: sources of another platform generation, not in 062's MigrationPlatformExport
                    MigrationPlatformExport.FileSystem,
                    (MigrationPlatformExport)35
                }.Contains(sourcePlatform);
        }

        /// <summary>
        /// Imports items from a file that was uploaded earlier into the temp folder. The body holds
        /// the file name only, not the file content.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Import_Users_File_Action")]
        public NotificationActionResult ImportUsersFromFile([FromBody] string fileName)
        {
            NotificationActionResult result;
            string tempFilePath = null;
            try
            {
                // The file name from the request is combined with the temp folder through
                // CombineSafePath, not a plain Path.Combine.
                // The name is the relative path FileUploadController returns: under the temp root, not a new subfolder.
                tempFilePath = PathUtility.CombineSafePath(Dependencies.LocationManager.GetTempFolder(false), fileName);
                // The file is deleted only after the import and the cache clear succeed; when an
                // exception is thrown, the catch blocks don't delete it.
                _userManager.ImportFromFile(Dependencies.UserInfoProvider.ConfigurationId, tempFilePath);
                DeleteConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId);
                Dependencies.LocationManager.DeleteFile(tempFilePath);
                var result1 = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_CSV_Import_Users"),
                                    NotificationMessage.Create("Notification_Flashbar_Info_Message_Users_Imported", Dependencies.ConfigurationProvider.CurrentConfigurationName));
                result = CreateSuccessResponse(result1);
            }
            catch (InvalidDataException ex)
            {
                // An import that throws InvalidDataException gets a specific localized message,
                // used as both title and text.
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Import_Users_File_Action", ex);
                string error = Dependencies.LocalizationProvider.Get("Notification_Flashbar_Error_Message_Invalid_Users_Import_File");
                result = CreateErrorResponse(error, error);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Import_Users_File_Action", ex);

                result = CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
            return result;
        }

        /// <summary>
        /// Streams the items of the configuration as a CSV attachment.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [Marker]
        [AuditAction("Audit_Exported_Users_Action")]
        public HttpResponseMessage ExportUsers()
        {
            var result = new HttpResponseMessage();
            try
            {
                // The stream is handed to StreamContent and read when the response body is sent.
                Stream stream = _userManager.ExportToFile();

                result.Content = new StreamContent(stream);
                result.StatusCode = HttpStatusCode.OK;
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The file name is "users-" plus the configuration name plus ".csv", passed
                // through CleanFileName.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = StringUtil.CleanFileName("users-" + _configurationProvider.CurrentConfigurationName + @".csv")
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Exported_Users_Action", ex);

                // On failure the response has status 500 and no content.
                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }

        /// <summary>
        /// Streams a sample CSV under the fixed name "users-sample.csv"; errors give status 500 as
        /// in ExportUsers.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [Marker]
        [AuditAction("Audit_Exported_Sample_Users_Action")]
        public HttpResponseMessage ExportSample()
        {
            var result = new HttpResponseMessage();
            try
            {
                Stream stream = _userManager.ExportSample();

                result.Content = new StreamContent(stream);
                result.StatusCode = HttpStatusCode.OK;
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "users-sample.csv"
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Exported_Sample_Users_Action", ex);

                result.StatusCode = HttpStatusCode.InternalServerError;
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of every item of the configuration straight from the user manager, with
        /// no filter, no cache and no import-in-progress check.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult<List<int>> GetAllUserIds()
        {
            // On failure the error response built in the catch is returned to the caller.
            var result = new NotificationActionResult<List<int>>();
            try
            {
                result.Value = _userManager.GetConfigurationMigrationItems().Select(e => e.Id).ToList();
                result.Status = new Status { Success = true };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_GetAllUserIds", ex);

                result = CreateErrorResponse<List<int>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        /// <summary>
        /// Returns the ids of the cached items that pass SearchUsersExtended, so only the type,
        /// migrate and priority criteria apply, not text or column filters. While an import runs
        /// the list is empty.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult<List<int>> GetAllUserIdsFromFilters([FromBody] UserFilterModel userFilters)
        {
            var result = new NotificationActionResult<List<int>>();
            try
            {
                bool isImportUsersFromSourceInProgress = CheckIsImportUsersFromSourceInProgress().Value;
                var allUsers = GetConfigurationMigrationItemsFromCache(Dependencies.UserInfoProvider.ConfigurationId, isImportUsersFromSourceInProgress);
                result.Value = SearchUsersExtended(allUsers, userFilters).Select(e => e.Id).ToList();
                result.Status = new Status { Success = true };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_GetAllUserIdsFromFilters", ex);

                result = CreateErrorResponse<List<int>>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        /// <summary>
        /// Asks the tools service to delete the migration history of the selected items and reports
        /// either success or how many items failed.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [AuditAction("Audit_Clear_Migration_History_Action")]
        public NotificationActionResult ClearMigrationHistory([FromBody] List<int> ids)
        {
            NotificationActionResult result;
            try
            {
                // ApplicationName carries the configuration id as a string. Ids carries the
                // ImportName values of the selected items, not their numeric ids, and any id not
                // found in the configuration drops out.
                var request = new ClearHistoryRequest
                {
                    ApplicationName = Dependencies.UserInfoProvider.ConfigurationId.ToString(),
                    ProjectId = Dependencies.ConfigurationProvider.CurrentProjectId,
                    CustomerId = Dependencies.UserContext.CustomerId,
                    UserId = Dependencies.UserContext.UserId,
                    IpAddress = Dependencies.UserContext.IpAddress,
                    UserAgent = Dependencies.UserContext.UserAgent,
                    Ids = _userManager.GetConfigurationMigrationItems(_dependencies.ConfigurationProvider.CurrentConfigurationId).Where(e => ids.Contains(e.Id))
                                                       .Select(e => e.ImportName)
                                                       .ToList()
                };
                ActionResult<DeleteMigrationHistoryResult> grpcResult = _serviceCaller.SendMessage(() => this._toolsService.ClearHistory(request));
                if (grpcResult.Success)
                {

                    var infoMessage = PublishCustomerInfoNotification(NotificationMessage.Create("Notification_Flashbar_Source_Item_Clear_History"),
                                                  NotificationMessage.Create("Notification_Flashbar_Info_Message_Source_User_Report_Deleted", Dependencies.ConfigurationProvider.CurrentConfigurationName));
                    result = CreateSuccessResponse(infoMessage);
                }
                else
                {
                    // The failure path audits the failed items, then builds the error text from
                    // their count and a plural suffix. A count of 1 gives an empty suffix and 3
                    // gives "s"; a null result gives a null count and "s".
                    LogDeleteMigrationHistoryResult(grpcResult.Value);
                    var errorMessage = PublishUserErrorNotification(
                        NotificationMessage.Create("Notification_Flashbar_Source_Item_Clear_History"),
                        NotificationMessage.Create("Notification_Flashbar_Source_Item_Clear_History_Error",
                            Dependencies.ConfigurationProvider.CurrentConfigurationName,
                            grpcResult.Value?.FailedItems?.Count(),
                            (grpcResult.Value?.FailedItems?.Count() == 1 ? string.Empty : "s")));
                    result = CreateErrorResponse(errorMessage);
                }

            }
            catch (ServiceCommunicationException ex)
            {
                Logger.Error(ex, "ClearMigrationHistory ServiceCommunicationException error");
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Clear_Migration_History_Action", ex);
                result = CreateErrorResponse(ServerErrorTitleKey, ServiceCommunicationErrorMessageKey);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Clear_Migration_History_Action", ex);
                result = CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }

        /// <summary>
        /// Audits the failed items of a history deletion; a null result writes nothing.
        /// </summary>
        private void LogDeleteMigrationHistoryResult(DeleteMigrationHistoryResult deleteMigrationHistoryResult)
        {
            if (deleteMigrationHistoryResult == null)
            {
                return;
            }
            // Failed items are ordered by ItemId before Json.NET serializes them, so the JSON
            // lists them in a stable order.
            var jsonInfo = JsonConvert.SerializeObject(deleteMigrationHistoryResult.FailedItems.OrderBy(e => e.ItemId));

            // The audit entry carries the result's own error message as its argument, a localized
            // exception text, and the JSON as extra detail.
            _dependencies.AuditManager
                         .AuditError(AuditMessage.Create(
                             "Audit_Error_Delete_Migration_History_From_Azure_Blob",
                             new object[] { deleteMigrationHistoryResult.AuditErrorMessage }
                         ),
                         new Exception(Dependencies.LocalizationProvider.Get("Not all migration history deleted from azure blob. Check JSON for detailed information")),
                         jsonInfo);
        }

        /// <summary>
        /// Returns which grid columns are visible, the full column set for each entry of the
        /// platform configuration, and the bulk actions allowed for the current source and
        /// destination.
        /// </summary>
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        [HttpGet]
        public NotificationActionResult<UserGridConfigModel> GetColumnsConfiguration()
        {
            try
            {
                // Reads the platforms by property name, where the other actions read
                // Configuration.MigrationPlatform and MigrationPlatformImport.
                var currentSource = _configurationProvider.GetConfigurationProperty<MigrationPlatformExport>("MigrationPlatform");
                var currentDestination = _configurationProvider.GetConfigurationProperty<MigrationPlatformImport>("MigrationPlatformImport");
                // Same duplicate rule as in GetNewMigrationModel, so the grid and the default item
                // use the same column set.
                var duplicateAllowed = currentDestination == MigrationPlatformImport.Office365 && _configurationProvider.Configuration.SharePointOnlineMigrationApi;
                var visibleColumnSet = MigrationItemPropertiesConfiguration.GetVisibleColumns(currentSource, currentDestination,
                                                                                               _configurationProvider.Configuration.ExchangeWsIncludeRecoverableMailItems, duplicateAllowed);

                var fullColumnConfiguration = MigrationItemPropertiesConfiguration.GetFullColumnsConfiguration(currentSource, currentDestination,
                                                                                                                _configurationProvider.Configuration.ExchangeWsIncludeRecoverableMailItems,
                                                                                                                duplicateAllowed);
                //Send Email Notification visibility setting

                EmailNotificationModel uploadNotification = _emailNotificationsManager.Get(Dependencies.UserInfoProvider.ProjectId)
                            .FirstOrDefault(e => e.Type == PoweredBy.DataAccess.Models.EmailNotificationType.UserCompleted);

                // The SendEmailOnComplete column is shown only when the project has an email
                // notification of type UserCompleted and it is enabled. It is then added to every
                // entry of the full configuration and to the visible set.
                if (uploadNotification != null)
                {
                    if (uploadNotification.Enable)
                    {
                        foreach (var pair in fullColumnConfiguration)
                        {
                            pair.Value.Add(MigrationItemColumnName.SendEmailOnComplete, true);
                        }
                        visibleColumnSet.Add(MigrationItemColumnName.SendEmailOnComplete, true);
                    }
                }

                // Column names are turned into strings with ToCamelCase for the response keys; the
                // outer keys of the full configuration are kept as they are.
                var result = new UserGridConfigModel()
                {
                    VisibleColumns = visibleColumnSet.ToDictionary(e => e.Key.ToString().ToCamelCase(), e => e.Value),
                    ColumnsConfiguration = fullColumnConfiguration.ToDictionary(e => e.Key,
                        e => e.Value.ToDictionary(column => column.Key.ToString().ToCamelCase(), column => column.Value)),
                    AllowedActions = GetAllowedActions(PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(currentSource),
                                                       PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(currentDestination))
                };
                return CreateSuccessResponse(result);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Get_Users_Configuration_Action", ex);
                return CreateErrorResponse<UserGridConfigModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        /// <summary>
        /// Prepares the new-item dialog: the export and import types allowed for the platforms, a
        /// default item, and the fields each type may set.
        /// </summary>
        [HttpPost]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public NotificationActionResult<NewMigrationItemModel> AddingNewMigrationItem([FromBody] UserType userType)
        {
            var result = new NotificationActionResult<NewMigrationItemModel>();
            try
            {
                var currentSource = _configurationProvider.Configuration.MigrationPlatform;
                var currentDestination = _configurationProvider.Configuration.MigrationPlatformImport;
                var duplicateAllowed = currentDestination == MigrationPlatformImport.Office365 && _configurationProvider.Configuration.SharePointOnlineMigrationApi;
                var fieldsConfiguration = MigrationItemPropertiesConfiguration.GetPossibleFieldsConfiguration(currentSource,
                                                                                                               currentDestination,
                                                                                                               _configurationProvider.Configuration.ExchangeWsIncludeRecoverableMailItems,
                                                                                                               duplicateAllowed);
                var exportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(currentSource, currentDestination)
                                                                      .Select(e => new MigrationItemTypeModel(Dependencies.LocalizationProvider, e))
                                                                      .ToList();
                var importTypes = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(currentSource, currentDestination)
                                                                      .Select(e => new MigrationItemTypeModel(Dependencies.LocalizationProvider, e))
                                                                      .ToList();

                // The requested type is used for both export and import. GetNewMigrationModel maps
                // the import type, so SelectedImportType below shows the mapped type.
                var user = GetNewMigrationModel(currentSource, currentDestination, userType, userType);

                NewMigrationItemModel model = new NewMigrationItemModel
                {
                    ExportTypes = exportTypes,
                    ImportTypes = importTypes,
                    User = user,
                    SelectedImportType = new MigrationItemTypeModel(Dependencies.LocalizationProvider, user.ImportType),
                    SelectedExportType = new MigrationItemTypeModel(Dependencies.LocalizationProvider, user.ExportType),
                    PossibleFieldsConfiguration = fieldsConfiguration
                };
                result.Value = model;
                result.Status = new Status { Success = true };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Dependencies.AuditManager
                            .AuditError("Audit_Error_On_Adding_New_Migration_Item_Action", ex);
                result = CreateErrorResponse<NewMigrationItemModel>(ServerErrorTitleKey, ServerErrorMessageKey);
            }

            return result;
        }
        /// <summary>
        /// Returns the four filter definitions for the grid. Their keys, ExportUserTypes,
        /// ImportUserTypes, Migrate and Priority, match the IUserTypeSettings properties that
        /// SearchUsersExtended reads. There is no try/catch here, so an exception goes to the Web
        /// API pipeline.
        /// </summary>
        [HttpGet]
        [AuthorizeAction(AccessLevel.ConfigurationAccess)]
        public IHttpActionResult GetFilterConfiguration()
        {
            var currentSource = _configurationProvider.Configuration.MigrationPlatform;
            var currentDestination = _configurationProvider.Configuration.MigrationPlatformImport;
            var exportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(currentSource, currentDestination).ToList();
            var importTypes = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(currentSource, currentDestination).ToList();

            var result = new[] {
                new NamedOption<string, string, object>(
                       "ExportUserTypes",
                       _dependencies.LocalizationProvider.Get("Placeholder_Filter_Exported_Item_Type"),
                       GetExportUserTypesForAngularSelect(exportTypes)),
                new NamedOption<string, string, object>(
                       "ImportUserTypes",
                       _dependencies.LocalizationProvider.Get("Placeholder_Filter_Imported_Item_Type"),
                       GetExportUserTypesForAngularSelect(importTypes)),
                new NamedOption<string, string, object>(
                       "Migrate",
                       _dependencies.LocalizationProvider.Get("Placeholder_Filter_Import_Item"),
                       BuildBooleanOptions()),
                new NamedOption<string, string, object>(
                       "Priority",
                       _dependencies.LocalizationProvider.Get("Placeholder_Filter_Priority_Item"),
                       BuildBooleanOptions()),
            };
            return Ok(result);
        }

        /// <summary>
        /// Import types decide the "MigrateSelectedAs..." actions and export types the "Add..."
        /// actions. The Team and TeamSite entries both test UserType.MicrosoftTeam, so they are
        /// always equal.
        /// </summary>
        private AllowedActionsModel GetAllowedActions(SourcePlatform currentSource, DestinationPlatform currentDestination)
        {
            var selector = MigrationItemPropertiesConfiguration.GetAllowedImportTypes(currentSource, currentDestination);
            var exportTypes = MigrationItemPropertiesConfiguration.GetAllowedExportTypes(currentSource, currentDestination);
            AllowedActionsModel allowedActions = new AllowedActionsModel
            {
                MigrateSelectedAsGoogleGroup = selector.Contains(UserType.Group),
                MigrateSelectedAsUser = selector.Contains(UserType.User),
                MigrateSelectedAsResource = selector.Contains(UserType.Resource),
                MigrateSelectedAsPublicFolder = selector.Contains(UserType.PublicFolder),
                MigrateSelectedAsUnifiedGroup = selector.Contains(UserType.UnifiedGroup),
                MigrateSelectedAsMicrosoftTeam = selector.Contains(UserType.MicrosoftTeam),
                MigrateSelectedAsTeamSite = selector.Contains(UserType.MicrosoftTeam),
                MigrateSelectedToSharedDrive = selector.Contains(UserType.TeamDrive),
                MigrateSelectedAsGoogleSpace = selector.Contains(UserType.GoogleSpace),

                AddResource = exportTypes.Contains(UserType.Resource),
                AddPublicFolder = exportTypes.Contains(UserType.PublicFolder),
                AddUnifiedGroup = exportTypes.Contains(UserType.UnifiedGroup),
                AddMicrosoftTeam = exportTypes.Contains(UserType.MicrosoftTeam),
                AddTeamSite = exportTypes.Contains(UserType.MicrosoftTeam),
                AddSharedDrive = exportTypes.Contains(UserType.TeamDrive),
                AddGroup = exportTypes.Contains(UserType.Group),
                AddDropboxTeamFolder = exportTypes.Contains(UserType.TeamSpaceFolder),
                AddGoogleSpace = exportTypes.Contains(UserType.GoogleSpace),

            };
            return allowedActions;
        }

        private ActionResult<ImportMigrationItemsState> CheckServerImportState()
        {
            // The configuration id goes to the tools service as a string, the same form
            // RunImportMigrationItems receives in its request builder.
            return _toolsService.CheckImportMigrationState(Dependencies.UserInfoProvider.ConfigurationId.ToString());
        }

        /// <summary>
        /// Builds the two options for the Migrate and Priority filters, true first and false
        /// second, with their texts from StringResolver.
        /// </summary>
        internal static object BuildBooleanOptions()
        {
            return new[]
            {
                new TextValuePair<string, object>(StringResolver.ResolveString(-755345847), true),
                new TextValuePair<string, object>(StringResolver.ResolveString(-755345825), false)
            };
        }

        /// <summary>
        /// Turns each type into a text/value option and sorts by the localized text, so the order
        /// follows the display language and not the enum order.
        /// </summary>
        private object GetExportUserTypesForAngularSelect(List<UserType> userTypes)
        {
            return userTypes.Select(ToUserTypeOption)
                            .OrderBy(e => e.Text)
                            .ToArray();
        }

        /// <summary>
        /// The option text is the localized name of the type and the value is its UserType.
        /// </summary>
        private TextValuePair<string, object> ToUserTypeOption(UserType userType)
        {
            var typeModel = new MigrationItemTypeModel(Dependencies.LocalizationProvider, userType);
            return new TextValuePair<string, object>(typeModel.Name, typeModel.Type);
        }
    }
}
