/*
 * Exports a user's Exchange folder items one at a time, with ExportItem as the per-item callback
 * passed to the inherited ExportFolderItems. Each item passes an item-class filter and two history
 * checks, is fetched in full, then passes an in-memory duplicate guard and a second history check.
 * It is then exported and saved by MailItemExporter. The pattern lists and the exported-ID set are
 * shared by every call on the instance. Failures are saved as item errors and counted in the
 * statistics, except import-thread and join-timeout exceptions, which are rethrown.
 */
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.ExchangeWS;
using Configuration = mireza.Migration.Core.Configuration;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using Item = Independentsoft.Exchange.Item;
using MessageType = mireza.Migration.Core.MessageType;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;
using Task = System.Threading.Tasks.Task;

internal sealed class ExchangeItemExporter : ExchangeFolderExporter
{
    /// <summary>
    /// We need a list of unique Item ID's for the item types we process in order to detect an infinite loop when saving an external item as internal item.
    /// This is needed because when an external item is saved as an internal item it will be processed again as an external item
    /// to be processed as an internal item, causing an infinite loop.
    /// </summary>
    private readonly HybridSet<string> _EXPORTED_ITEMS = new HybridSet<string>(false);
    /// <summary>
    /// Consulted for destination history before an item is fetched, and notified through
    /// CheckImport after each successful export.
    /// </summary>
    private readonly IImportMonitor _importMonitor;
    private readonly CategoryManager _categoryManager;
    private readonly IFailedItemManager _failedItemManager;

    /// <summary>
    /// Filled from ExchangeWsIncludedItemTypes, skipping null or empty entries. An item class must
    /// match at least one of these patterns, so an empty configuration list excludes every item
    /// that the special-folder rule does not let through.
    /// </summary>
    private readonly List<WildcardRegex> _includedItemTypes = new List<WildcardRegex>();
    /// <summary>
    /// Holds two fixed, case-insensitive patterns, IPM.Contact.* and IPM.DistList; IsAppointment
    /// tests item classes against exactly these.
    /// </summary>
    private readonly List<WildcardRegex> _specialSystemFolderItemTypes = new List<WildcardRegex>();

    private static readonly Logger Logger = LogManager.GetLogger("Migration.ExchangeWS.Operation.Importer.EmailProvider");

    /// <summary>
    /// Creates the instance.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="exchangeService">The exchange service.</param>
    /// <param name="exchangeWsUtils">The exchange folder scanner.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    public ExchangeItemExporter(Configuration configuration, ExchangeService exchangeService, ExchangeFolderScanner exchangeWsUtils, UserConfiguration userConfiguration, CategoryManager categoryManager, IImportMonitor importMonitor, IFailedItemManager failedItemManager)
        : base(configuration)
    {
        // exchangeService, exportState and _user are fields of the base exporter; exportState
        // receives the folder scanner.
        this.exchangeService = exchangeService;
        this.exportState = exchangeWsUtils;
        this._user = userConfiguration;
        _categoryManager = categoryManager;
        _importMonitor = importMonitor;
        _failedItemManager = failedItemManager;

        // This is the only place either pattern list is filled, so both must be ready before the
        // first ExportItem call.
        GetIncludedItemTypesRegularExpressions();
        GetSpecialSystemFolderItemTypesRegularExpressions();
    }

    private void GetIncludedItemTypesRegularExpressions()
    {
        foreach (var includedType in _configuration.ExchangeWsIncludedItemTypes.Where(v => !string.IsNullOrEmpty(v)))
        {
            _includedItemTypes.Add(new WildcardRegex(includedType, RegexOptions.IgnoreCase));
        }
    }

    private void GetSpecialSystemFolderItemTypesRegularExpressions()
    {
        _specialSystemFolderItemTypes.Add(new WildcardRegex(@"IPM.Contact.*", RegexOptions.IgnoreCase));
        _specialSystemFolderItemTypes.Add(new WildcardRegex(@"IPM.DistList", RegexOptions.IgnoreCase));
    }

    /// <summary>
    /// The per-item work is done in ExportItem, which GetEmailItems hands to the base
    /// ExportFolderItems as a callback.
    /// </summary>
    public void ExportFolderItems(UserStatistics userStatistics, List<ExchangeFolder> emailFolders)
    {
        GetEmailItems(userStatistics, emailFolders);
    }

    /// <summary>
    /// Gets the email items.
    /// </summary>
    /// <param name="userStatistics">The user statistics.</param>
    /// <param name="folders">The folders.</param>
    /// 
    private void GetEmailItems(UserStatistics userStatistics, List<ExchangeFolder> folders)
    {
        try
        {
            Logger.Debug("GetEmailItems started...");
            Logger.Debug("folders.Count: {0}", folders.Count);

            // The query stays empty unless deprovisioning mode is on and a non-blank
            // OfficeMailQuery is configured.
            var officeMailQuery = string.Empty;
            if(_configuration.IsDeprovisioningMode && !string.IsNullOrWhiteSpace(_configuration.Deprovisioning.OfficeMailQuery))
            {
                officeMailQuery = _configuration.Deprovisioning.OfficeMailQuery;
                Logger.Debug("Office mail query: <<<{0}>>>", officeMailQuery);
            }

            // Messages are filtered on sent time and other items on creation time, both between
            // EmailFromDate and EmailToDate inclusive.
            ExportFolderItems(userStatistics, folders, PropertyPathSets.GetItemBaseProperties(), GetMessageFilter(), GetAppointmentFilter(), ExportItem, officeMailQuery);
        }
        catch (Exception ex)
        {
            // Any exception that reaches here is logged with its message and passed on unchanged
            // to the caller.
            Logger.Warn(ex, "Exception encountered getting email items. Details: {0}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Prepare a filter object and return a filter based on migrateMailViaDateRange-settings.
    /// </summary>
    /// <returns></returns>
    private Independentsoft.Exchange.And GetMessageFilter()
    {
        // Both bounds are inclusive, so an item sent exactly at EmailFromDate or EmailToDate is
        // kept.
        IsGreaterThanOrEqualTo greaterThanOrEqualTo = new IsGreaterThanOrEqualTo(Independentsoft.Exchange.MessagePropertyPath.SentTime, _configuration.EmailFromDate);
        IsLessThanOrEqualTo lessThanOrEqualTo = new IsLessThanOrEqualTo(Independentsoft.Exchange.MessagePropertyPath.SentTime, _configuration.EmailToDate);
        return new Independentsoft.Exchange.And(greaterThanOrEqualTo, lessThanOrEqualTo);
    }

    /// <summary>
    /// Prepare a filter object and return a filter based on migrateMailViaDateRange-settings.
    /// </summary>
    /// <returns></returns>
    private Independentsoft.Exchange.And GetAppointmentFilter()
    {
        IsGreaterThanOrEqualTo greaterThanOrEqualTo = new IsGreaterThanOrEqualTo(Independentsoft.Exchange.ItemPropertyPath.CreatedTime, _configuration.EmailFromDate);
        IsLessThanOrEqualTo lessThanOrEqualTo = new IsLessThanOrEqualTo(Independentsoft.Exchange.ItemPropertyPath.CreatedTime, _configuration.EmailToDate);
        return new Independentsoft.Exchange.And(greaterThanOrEqualTo, lessThanOrEqualTo);
    }

    /// <summary>
    /// Called when [item export received].
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="statistics">The statistics.</param>
    /// <param name="folder">The folder.</param>
    public void ExportItem(Item item, UserStatistics statistics, ExchangeFolder folder)
    {
        // Decides whether one listed item should be migrated, fetches and exports it, and records
        // a success, an exclusion, an already-migrated result or an error in statistics and
        // history.
        Logger.Debug("OnItemExportReceived started...");

        string itemID;
        ItemResultExport res;
        var itemClass = item.ItemClass ?? string.Empty;

        Item itemFull;

        var currentDateTime = System.DateTime.Now;

        // res is created before any check so that every exit has a result object. Its Id starts as
        // a GUID plus timestamp and is replaced by the item ID when the item is excluded or
        // migrated.
        res = new ItemResultExport(_configuration, _user.ImportName)
        {
            Id = "ProcessID_" + Guid.NewGuid().ToString() + "---" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff")
        };

        itemID = item.ItemId.Id;

        // isAppointment holds only for a calendar folder on an Office 365 import with calendar
        // processing on, and only for a class matching the contact or distribution-list patterns.
        // Every other item is handled as a message.
        var isDoNotConvertDistributionListToContactEnabled = IsDoNotConvertDistributionListToContactEnabled(folder);
        var isAppointment = isDoNotConvertDistributionListToContactEnabled && IsAppointment(itemClass);

        // Excluded items return before the failed-item retry record is made. With
        // ExchangeWsLogExcludedItems on, they count as export failures and are saved as code 500
        // with their subject and class; otherwise only a warning is logged.
        if (!IsItemToBeMigrated(item, itemClass, isDoNotConvertDistributionListToContactEnabled))
        {
            var itemSubject = item.Subject ?? string.Empty;
            if (_configuration.ExchangeWsLogExcludedItems)
            {
                res.Id = itemID;
                statistics.EmailExportFailure++;
                ItemExporterBase.SaveItemError(res, itemID, MessageType.Mail, 500, string.Format("Excluded {0} by type {1}", itemSubject, itemClass), null);
                return;
            }

            Logger.Warn(
                "Item {0}, item id {1} and item class {2} not excluded by configuration, check ExchangeWsIncludedItemTypes configuration parameter",
                itemSubject, item.ItemId, item.ItemClass);
            return;
        }

        // Any other item takes its sent time from the item itself, so a non-message item reaches the
        // try block below and a failure there is recorded for it.
        var currentDate = isAppointment
                              ? ((Independentsoft.Exchange.Appointment)item).StartTime
                              : item.SentTime;

        // The retry record is attached to res so that errors saved later carry it; a null folder
        // gives a null folder ID here.
        res.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, _user.ImportName, itemID, MessageType.Mail, O365FailedItemHelper.CreateFailedMailItemDictionary(itemID, folder?.FolderId.Id), _user.ExportName);

        try
        {
            // Runs before anything is fetched; an exception from it is saved as an item error
            // below unless it is one of the two rethrown types.
            MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, Logger, itemID);

            // This first history check uses the listing's item ID, so an already migrated item is
            // skipped before it is downloaded.
            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _user.ImportName, itemID))
            {
                Logger.Debug("ExchangeWSImporter.OnItemExportReceived: Item has already been migrated (Configuration) {0}", itemID);
                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemID, _user.ImportName,
                                                     MessageType.Mail, true, true, "Item already present in configuration migration history");
                return;
            }

            // The monitor is asked by message type, item ID and currentDate, which is the
            // appointment start time or the item's sent time.
            if (_importMonitor.HadDestinationItem(MessageType.Mail, itemID, currentDate))
            {
                Logger.Debug("ExchangeWSImporter.OnItemExportReceived: Item has already been migrated (Database) {0}", itemID);
                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemID, _user.ImportName,
                                                     MessageType.Mail, true, true, "Item already present in database migration history");
                return;
            }

            itemFull = getItemFull(item);

            // Appointments take their marker from the entry ID and messages from the Internet
            // message ID. A null value is thrown as an error, which the catch below saves under a
            // fresh process ID.
            string internetMessageId = isAppointment ? itemFull.EntryId : ((Independentsoft.Exchange.Message)itemFull).InternetMessageId;

            if(internetMessageId == null)
            {
                res.Id = "ProcessID_" + Guid.NewGuid().ToString() + "---" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff");
                throw new ExchangeWSExporterException("Internet message id is null.");
            }

            // From here itemID is the full item's ID, which the exported set, the second history
            // check, MailItemExporter and any saved error use.
            itemID = itemFull.ItemId.Id;

            // The date goes in brackets before the subject as day/month/year with 24-hour time.
            var currentSubject = string.Format("[{0}] {1}", currentDate.ToString("dd/MM/yyyy HH:mm:ss"), itemFull.Subject);

            // The marker is the message ID joined to the import name by an underscore; for
            // example, message ID abc and import name user1 give abc_user1, so each import user
            // gets its own history entry for the same message.
            var itemImportedMarker = internetMessageId;
            itemImportedMarker += "_" + _user.ImportName;

            // Add the item to the internal list in order to detect infinite loop when an external item is saving as an
            // internal item (and therefore processed again as external item).
            if (!_EXPORTED_ITEMS.Add(itemID))
            {
                // Add returns false for an ID already in the set, so a repeat on this instance
                // returns silently, with no result saved and nothing counted.
                Logger.Debug("ExchangeWSImporter.OnItemExportReceived: Item has already been migrated (internal list) {0}", itemID);
                return;
            }

            res.UserId = _user.ImportName;
            res.Details = currentSubject;
            res.DetailedType = MessageType.Mail.ToString();

            Logger.Debug("ExchangeWSImporter.OnItemExportReceived: Migrating item {0}", itemID);
            res.Id = itemID;

            IMigrationHistoryWorkerManager historyManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            // Finding either the marker or the full item ID in configuration history counts as
            // already migrated.
            if (historyManager.HadHistoryResult(_configuration, _user.ImportName, itemImportedMarker) ||
                historyManager.HadHistoryResult(_configuration, _user.ImportName, itemID))
            {
                Logger.Debug("ExchangeWSImporter.OnItemExportReceived: Item has already been migrated (Configuration) {0}", itemID);
                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemID, _user.ImportName,
                                                     MessageType.Mail, true, true, "Item already present in configuration migration history");
                return;
            }

            // Only with ExchangeWsMigrateSmimeUnmodified on and a class equal to IPM.Note.SMIME,
            // ignoring case, does Save receive false as its second argument; every other item
            // passes true.
            bool isSmimeUnModified = _configuration.ExchangeWsMigrateSmimeUnmodified && "IPM.Note.SMIME".Equals(itemFull.ItemClass, StringComparison.OrdinalIgnoreCase);

            // processed stays true when MailItemExporter reports the item as already processed. In
            // that case res is saved with code 201, the item counts as a success and it still
            // reaches CheckImport.
            var processed = true;

            // Get the item
            long originalSize = 0;

            using (MailItemExporter eip = new MailItemExporter(this._configuration, this._user, itemID, folder, currentDateTime, _categoryManager))
            {
                if (!eip.ItemHasBeenProcessed(_user.ImportName))
                {
                    // A false return from the export or from Save sets processed to false, which
                    // skips saving res, the success count and CheckImport; no failure is counted
                    // either.
                    if (isAppointment ? eip.ExportAppointment((Independentsoft.Exchange.Appointment)itemFull, this.exchangeService, statistics, 0) : eip.ExportMessage((Independentsoft.Exchange.Message)itemFull, statistics, 0, false, res.FailedItem))
                    {
                        // save items to db
                        if (eip.Save(statistics, !isSmimeUnModified, null))
                        {
                            // The base-class pendingCount grows only when Save succeeds.
                            this.pendingCount++;
                        }
                        else
                        {
                            processed = false;
                        }
                    }
                    else
                    {
                        processed = false;
                    }
                }
                else
                {
                    res.Code = 201;
                    res.Reason = "Item already present in new data store migration history";
                }

                if (processed)
                {
                    // OriginalSize is read here while eip is still inside its using block, before
                    // it is disposed.
                    originalSize = eip.OriginalSize;
                    res.Save(true, true);

                    statistics.EmailExportSuccess++;
                }
            }

            // originalSize stays 0 unless the item was processed, and only processed items are
            // reported to the monitor.
            if (processed && _importMonitor != null)
            {
                _importMonitor.CheckImport(itemID, originalSize, statistics, MessageType.Mail, null);
            }
        }
        catch (ImportThreadException)
        {
            //trick to allow the program to stop the execution
            throw;
        }
        catch (ThreadJoinTimeoutIsOverException)
        {
            // Like ImportThreadException, a join timeout is passed up rather than being saved as
            // an item error or counted as a failure.
            throw;
        }
        catch (Exception ex)
        {
            // Every other exception counts one export failure and is saved against itemID together
            // with the retry record in res.
            statistics.EmailExportFailure++;
            ItemExporterBase.SaveItemError(res, itemID, MessageType.Mail, ex);
        }
    }

    /// <summary>
    /// An empty item class defaults to IPM.NOTE. Classes matching the contact or distribution-list
    /// patterns are fetched with GetAppointment, and header-only configurations fetch the message
    /// with detail properties and no stream. Anything else goes through GetItemFile, which streams
    /// the content into intermediate storage.
    /// </summary>
    private Item getItemFull(Independentsoft.Exchange.Item item)
    {
        string itemClass = "IPM.NOTE";

        if (!string.IsNullOrEmpty(item.ItemClass))
        {
            itemClass = item.ItemClass;
        }

        if (IsAppointment(itemClass))
        {
            return this.exchangeService.GetAppointment(item.ItemId, 0); // Get the full item
        }
        else
        {
            if (this._configuration.MessageHeadersOnly)
            {
                return this.exchangeService.GetMessage(item.ItemId, PropertyPathSets.GetMessageDetailProperties(), null, 0);
            }
            else
            {
                // Get mail message to temp file
                return GetItemFile(item);
            }
        }
    }

    /// <summary>
    /// The temp path is requested even when the storage is memory, where it goes unused.
    /// </summary>
    private Item GetItemFile(Item item)
    {
        Stream tempMailStream = null;
        string tempFilePath = mireza.Migration.Core.MailMessageUtils.GetTempFileName(_configuration);

        try
        {
            // Any MailStorage value not listed leaves the stream null, and GetMessage then
            // receives null.
            switch (_configuration.MailStorage)
            {
                case IntermediateMailStorage.Memory:
                    tempMailStream = new MemoryStream();
                    break;
                case IntermediateMailStorage.EncryptedFile:
                    tempMailStream = new ResettableCryptoStream(tempFilePath, FileHashType.None, FileHashType.None, BackingFileOperation.Preserve); // this constructor encrypts with a fresh AES key; no hash is taken
                    break;
                case IntermediateMailStorage.SystemFile:
                    tempMailStream = AutoDeleteFileStream.Create(tempFilePath);
                    break;
            }

            var result = this.exchangeService.GetMessage(item.ItemId, PropertyPathSets.GetMigrationProperties(_configuration), tempMailStream, 0); // Get the full item
            return result;
        }
        finally
        {
            // Disposed as soon as GetMessage returns or throws, so the stream lives only for this
            // one fetch.
            tempMailStream?.Dispose();
        }
    }

    /// <summary>
    /// Determines whether [is available to be exported] [the specified email item class].
    /// </summary>
    /// <param name="item"></param>
    /// <param name="emailItemClass">The email item class.</param>
    /// <param name="isSpecialFolder"></param>
    /// <returns>
    ///   <c>true</c> if [is available to be exported] [the specified email item class]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsItemToBeMigrated(Item item, string emailItemClass, bool isSpecialFolder)
    {
        // An item passes when its class matches an include pattern and item.ItemClass, as received
        // rather than the null-replaced class, is not in ExchangeWsExcludedItemTypes. Otherwise,
        // in a special folder it still passes when it matches the contact or distribution-list
        // patterns. For example, IPM.DistList with no include match still passes in a qualifying
        // calendar folder.
        var condition = new
                  {
                      emailItemClass
                  };

        var isInIncludeListAndIsNotExcluded = this._includedItemTypes.Any(iit => iit.IsMatch(condition.emailItemClass)) && !_configuration.ExchangeWsExcludedItemTypes.Contains(item.ItemClass);

        if (!isInIncludeListAndIsNotExcluded)
        {
            if (isSpecialFolder)
            {
                return IsAppointment(condition.emailItemClass);
            }
        }

        return isInIncludeListAndIsNotExcluded;
    }

    /// <summary>
    /// Returns true only when the user processes calendars, the import platform is
    /// Office365CloudApp or Office365CSV, and the folder is a basic calendar folder. folder is read
    /// only in that last case.
    /// </summary>
    private bool IsDoNotConvertDistributionListToContactEnabled(ExchangeFolder folder)
    {
        if (_user.ProcessCalendar)
        {
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365CloudApp || _configuration.MigrationPlatformImport == MigrationPlatformImport.Office365CSV)
            {
                return folder.FolderType == BasicFolderType.BasicCalendarFolder;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether the specified item class is appointment.
    /// </summary>
    /// <param name="itemClass">The item class.</param>
    /// <returns>
    ///   <c>true</c> if the specified item class is appointment; otherwise, <c>false</c>.
    /// </returns>
    private bool IsAppointment(string itemClass)
    {
        // Despite its name, this matches only the two fixed patterns IPM.Contact.* and
        // IPM.DistList, ignoring case; a null class is passed to IsMatch as it is.
        return this._specialSystemFolderItemTypes.Any(iit => iit.IsMatch(itemClass));
    }
}
