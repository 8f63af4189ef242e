/*
 * Exports a user's Exchange mail, and calendar items where enabled, by giving the base class's
 * folder walk a date-range filter and a per-item callback. The constructor fills two wildcard
 * lists up front. One holds the item classes allowed by configuration. The other holds fixed
 * patterns treated as calendar-attached classes. For each listed item, ProcessEmailItem checks
 * migration history and class support, fetches the full item, skips ids already seen in this run,
 * converts and saves it, and updates statistics and the result record.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

internal sealed class EmailExporter : ExchangeItemExporter
{
    /// <summary>
    /// Item ids handled during this exporter's lifetime; Add returns false for a repeat, which ends
    /// processing of that item early.
    /// </summary>
    private readonly HybridSet<string> _eMailItems = new HybridSet<string>(false);
    /// <summary>
    /// An item class must match at least one of these patterns to pass the include check.
    /// </summary>
    private readonly List<WildcardRegex> _includedType = new List<WildcardRegex>();
    /// <summary>
    /// Consulted only by IsAttachedToCalendar, which uses a match to pick the appointment path
    /// inside calendar folders.
    /// </summary>
    private readonly List<WildcardRegex> _excludedType = new List<WildcardRegex>();
    private readonly IImportMonitor _statusMonitor;
    private readonly CategoryManager _categoryManager;
    public EmailExporter(Configuration configuration, mireza.Migration.ExchangeWS.ExchangeService service, FolderMapper folderMapper, mireza.Migration.Core.UserConfiguration user, CategoryManager categoryManager, IImportMonitor statusMonitor)
    :base(configuration)
    {
		exchangeService = service;
		context = folderMapper;
		_user = user;
        _categoryManager = categoryManager;
        _statusMonitor = statusMonitor;
	    // Both lists are filled here so they are complete before Export can call the per-item
	    // callback.
	    ProcessIncludedType();
        ProcessExcludedType();

    }
    private static readonly Logger logger = LogManager.GetLogger("ExchangeEmailItems");



    private void ProcessIncludedType()
    {
        // Null or empty entries are dropped; with none left, only calendar-attached classes in
        // calendar folders can pass IsSupportedItemClass.
        foreach (var eItem in _configuration.ExchangeWsIncludedItemTypes.Where(d => !string.IsNullOrEmpty(d)))
        {
            _includedType.Add(new WildcardRegex(eItem, RegexOptions.IgnoreCase));
        }
    }

    private void ProcessExcludedType()
    {
        // Leading and trailing wildcards plus IgnoreCase make these match any class containing the
        // text, in any letter case.
        _excludedType.Add(new WildcardRegex("*IPM.Microsoft*", RegexOptions.IgnoreCase));
        _excludedType.Add(new WildcardRegex("*IPM.Post*", RegexOptions.IgnoreCase));
    }

    public void Export(UserStatistics statistics, List<FolderInfo> parentList)
    {
        ProcessEmailItemsWsAsync(statistics, parentList);
    }
    /// <summary>
    /// Processes the email items.
    /// </summary>
    /// <param name="statistics">The statistics.</param>
    /// <param name="parentList">The parent list.</param>
    private void ProcessEmailItemsWsAsync(UserStatistics statistics, List<FolderInfo> parentList)
    {
        try
        {
            logger.Debug("Retreving Information from the Exchange Server...");
            logger.Debug($"Collected {parentList.Count} Mailfolders to process.");
            // Summary property paths keep the listing light; ProcessEmailItem later fetches the
            // full item for each entry.
            ExportFolderItems(statistics, parentList, PropertyPathCatalog.GetItemSummaryPaths(), GetEmailFilter(), GetAppointmentFilter(), ProcessEmailItem);
        }
        catch (System.Exception ex)
        {
            logger.Warn(ex, $"Error retreving email items. Exception: { ex.Message }");
            // Rethrown after logging so the caller sees the failure of the whole folder walk.
            throw;
        }

    }


    private And GetEmailFilter()
    {
        // Both bounds are inclusive, so messages sent exactly on either configured date are kept.
        IsGreaterThanOrEqualTo dateFromRestriction = new IsGreaterThanOrEqualTo(MessagePropertyPath.SentTime, _configuration.EmailFromDate);
        IsLessThanOrEqualTo dateToRestriction = new IsLessThanOrEqualTo(MessagePropertyPath.SentTime, _configuration.EmailToDate);
        return new And(dateFromRestriction, dateToRestriction);
    }
    private And GetAppointmentFilter()
    {
        // Appointments are bounded by creation time rather than sent time, using the same
        // configured dates.
        IsGreaterThanOrEqualTo dateFromRestriction = new IsGreaterThanOrEqualTo(ItemPropertyPath.CreatedTime, _configuration.EmailFromDate);
        IsLessThanOrEqualTo dateToRestriction = new IsLessThanOrEqualTo(ItemPropertyPath.CreatedTime, _configuration.EmailToDate);
        return new And(dateFromRestriction, dateToRestriction);
    }

    /// <summary>
    /// Processes the email item.
    /// </summary>
    /// <param name="receivedItem">The received item.</param>
    /// <param name="statistics">The statistics.</param>
    /// <param name="folder">The folder.</param>
    private void ProcessEmailItem(Independentsoft.Exchange.Item receivedItem, UserStatistics statistics, FolderInfo folder)
    {
        logger.Debug("Process single email item");
        // Start time of this item, passed to the converter for diagnostics.
        var diagnotics = DateTime.Now;
        string itemId = receivedItem.ItemId.Id;
        // Gets a unique placeholder id so that errors raised before the real id is known are still
        // saved under a distinct key.
        var result = new ItemResultExport(_configuration, _user.ImportName) { Id = $"ErrorID-{ Guid.NewGuid().ToString() }" };
        try
        {
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, itemId);
            // This first history check uses the summary id and avoids the cost of a full fetch.
            if (MigrationHistoryManager.HadHistoryResult(_configuration, _user.ImportName, itemId))
            {
                logger.Debug($"Item {itemId} already present in migration History.");
                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _user.ImportName, MessageType.Email, true, true);
                return;
            }
            var itemClass = receivedItem.ItemClass ?? string.Empty;
            var isCalendarFolder = IsCalendarFolder(folder);
            // Unsupported items are saved as a 500 error and counted as failures only when
            // excluded-item logging is on; otherwise they are just logged as a warning.
            if (!IsSupportedItemClass(receivedItem, itemClass, isCalendarFolder))
            {
                var subject = receivedItem.Subject ?? string.Empty;
                if (_configuration.ExchangeWsLogExcludedItems)
                {
                    result.Id = itemId;
                    statistics.EmailExportFailure++;
                    ItemExporterBase.SaveItemError(result, _userId, itemId, MessageType.Email, 500, $"Filtered out message. {subject} of type {itemClass}.");
                }
                else
                    logger.Warn($"Skipped message: {subject}, {receivedItem.ItemId}, {receivedItem.ItemClass}.");

                return;
            }
            // The appointment path needs both a calendar folder and a calendar-attached class; any
            // other item in a calendar folder goes through the message path.
            bool isCalendar = isCalendarFolder && IsAttachedToCalendar(itemClass);
            var item = GetItem(receivedItem, isCalendar);

            // The stable key is EntryId for appointments and InternetMessageId for messages;
            // without it the item is recorded as an error by the catch below.
            string newItemId = isCalendar ? item.EntryId : ((Message)item).InternetMessageId;
            if (newItemId == null)
            {
                result.Id = $"ErrorID-{Guid.NewGuid()}";
                throw new ItemExportException("No id present in the message or calender item");
            }
            // From here on, itemId is the id of the fully fetched item rather than the one from
            // the summary.
            itemId = item.ItemId.Id;
            string newItemDetail = isCalendar ? $"{((Appointment)item).StartTime} | {item.Subject}" : $"{((Message)item).SentTime} | {item.Subject}";
            var uniqueCombinedItemId = newItemId;
            // Example: key "<m1@host>" and import name "u1" give "<m1@host>:ou=u1".
            uniqueCombinedItemId += $":ou={_user.ImportName}";
            // This runs after the fetch, so a repeated item still costs one server call but is
            // never converted twice.
            if (!_eMailItems.Add(itemId))
            {
                logger.Debug($"Item {itemId} already present in work list");
                return;
            }
            result.UserId = _user.ImportName;
            result.Details = newItemDetail;
            result.DetailedType = MessageType.Email.ToString();
            logger.Debug($"Process email item {itemId}");
            result.Id = itemId;
            // The second history check covers both the per-user combined key and the full item's
            // id.
            if (MigrationHistoryManager.HadHistoryResult(_configuration, _user.ImportName, uniqueCombinedItemId) ||
                MigrationHistoryManager.HadHistoryResult(_configuration, _user.ImportName, itemId))
            {
                logger.Debug($"Item {itemId} already present in migration History.");
                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _user.ImportName, MessageType.Email, true, true);
                return;
            }
            // False only when unmodified S/MIME migration is enabled and the class is exactly the
            // multipart-signed class, compared case-insensitively; the value is passed to Save.
            var reprocessItem = !_configuration.ExchangeWsMigrateSmimeUnmodified || !"IPM.Note.SMIME.MultipartSigned".Equals(item.ItemClass, StringComparison.OrdinalIgnoreCase);
            bool sucessfulItemProcess = true;
            using (MessageItemExporter converter = new MessageItemExporter(_configuration, _user, itemId, folder, diagnotics, _categoryManager))
            {
                // If the converter reports the item as already imported, the result gets code 201
                // and still counts as a success below.
                if (!converter.ItemHasBeenProcessed(_user.ImportName))
                {
                    var convert = isCalendar ? converter.ExportAppointment((Appointment)item, exchangeService, statistics, 0) : converter.ExportMessage((Message)item, statistics, 0, false);
                    if (convert)
                    {

                        if (converter.Save(statistics, reprocessItem))
                        {
                            PageSize++;

                        }
                        else
                        {
                            // A failed save or conversion skips the success path below, and this
                            // branch increments no failure counter.
                            sucessfulItemProcess = false;
                        }
                    }
                    else
                    {
                        sucessfulItemProcess = false;
                    }
                }
                else
                {
                    result.Code = 201;
                    result.Reason = "Item has already been imported.";
                }
                // Reached both for a new import that saved and for an already-imported item.
                if (sucessfulItemProcess)
                {
                    result.Save(true);
                    statistics.EmailExportSuccess++;
                    _statusMonitor?.CheckImport(itemId, converter.OriginalSize, statistics, MessageType.Email);
                }
            }
        }
        catch (ImportThreadException)
        {
            // Propagated out of the callback unchanged and not counted in the statistics.
            throw;
        }
        catch (System.Exception ex)
        {
            // Any other error is counted and saved for this item, and the callback returns
            // normally so the walk can continue.
            statistics.EmailExportFailure++;
            ItemExporterBase.SaveItemError(result, _userId, itemId, MessageType.Email, ex);
        }
    }

    /// <summary>
    /// Appointments are fetched with all flags. Messages use the summary paths in headers-only
    /// mode, or else the paths built from configuration.
    /// </summary>
    private Independentsoft.Exchange.Item GetItem(Independentsoft.Exchange.Item receivedItem, bool isCalendar)
    {
        if (isCalendar)
        {
            return exchangeService.GetAppointment(receivedItem.ItemId, FlagProperty.IncludeAll);
        }
        if (_configuration.MessageHeadersOnly)
        {
            return exchangeService.GetMessage(receivedItem.ItemId, PropertyPathCatalog.GetMessageSummaryPaths(), FlagProperty.IncludeAll);
        }
        return exchangeService.GetMessage(receivedItem.ItemId, PropertyPathCatalog.BuildMessagePaths(_configuration), FlagProperty.IncludeAll);
    }

    /// <summary>
    /// Passes when the class matches an include pattern and is not in the configured exclusion
    /// list, which is an exact Contains on the raw class. In calendar folders, calendar-attached
    /// classes pass even when they fail that check.
    /// </summary>
    private bool IsSupportedItemClass(Independentsoft.Exchange.Item receivedItem, string itemClass, bool isCalendarFolder)
    {
        var itemClassRegex = itemClass;
        var isValid = _includedType.Any(includedType => includedType.IsMatch(itemClassRegex))
            && !_configuration.ExchangeWsExcludedItemTypes.Contains(receivedItem.ItemClass);
        if (!isValid && isCalendarFolder)
        {
            isValid = IsAttachedToCalendar(itemClassRegex);
        }
        return isValid;
    }

    /// <summary>
    /// True only when the user processes calendars, the platform is Exchange Online or on-premises
    /// Exchange, and the folder type is Calendar.
    /// </summary>
    private bool IsCalendarFolder(FolderInfo folder)
    {
        if (_user.ProcessCalendar)
        {
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnline ||
                _configuration.MigrationPlatformImport == MigrationPlatformImport.ExchangeOnPremisis)
                return folder.GetFolderType() == BasicFolderType.Calendar;
        }
        return false;
    }

    /// <summary>
    /// A null class never reaches this method, because callers pass the class already coalesced to
    /// an empty string.
    /// </summary>
    private bool IsAttachedToCalendar(string itemClass)
    {
        return _excludedType.Any(excludedType => excludedType.IsMatch(itemClass));
    }
}
