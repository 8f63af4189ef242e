/*
 * Pages through a Scalix folder's item listing over HTTP, ten entries per request, and hands each
 * entry-id element to a per-item exporter that fetches and saves mail, calendar, contact or group
 * data. ExportMail, ExportCalendar and ExportTasks first check the folder kind and return early on
 * a mismatch; ExportContacts has no such check. Mail and calendar folders both run through
 * ExportItems. For each item the steps go: stop check, extraction, de-duplication against the
 * resultCheck set, migration-history check, type-specific export, then the result record and
 * statistics. A failed page request records one failure for that page URL, and the loop moves on
 * to the next page.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Scalix;
using NLog;

/// <summary>
/// Exports the items of a folder from a Scalix Web service
/// </summary>
sealed class FolderExporter
{
    static Logger log = LogManager.GetLogger("UserExporter");

    ExportFolder folder;
    UserConfiguration userConfig;
    /// <summary>
    /// Entry ids already handled. Add returning false makes the item loops skip an id, so each id
    /// passed through this set is exported at most once.
    /// </summary>
    HybridSet<string> resultCheck;
    string importName;
    WebRequestHelper httpClient;
    IImportMonitor importMonitor;
    Configuration config;

    /// <summary>
    /// Creates a Scalix folder exporter
    /// </summary>
    /// <param name="c">Scalix Configuration</param>
    /// <param name="folder">Folder to export</param>
    /// <param name="userConfig">User configuration</param>
    /// <param name="resultCheck">Entry ids already handled</param>
    /// <param name="importMonitor">Import monitor, may be null</param>
    public FolderExporter(Configuration c, ExportFolder folder, UserConfiguration userConfig, ref HybridSet<string> resultCheck, IImportMonitor importMonitor)
    {
        this.config = c;
        this.folder = folder;
        this.userConfig = userConfig;
        this.resultCheck = resultCheck;
        this.importName = userConfig.ImportName;
        // One helper per folder exporter, passed into every item exporter, so listing and item
        // requests use the same instance.
        this.httpClient = new WebRequestHelper(c);
        this.importMonitor = importMonitor;
    }

    /// <summary>
    /// Exports Email from the folder 
    /// </summary>
    /// <param name="Stats"></param>
    public void ExportMail(UserStatistics Stats)
    {
        // Only the three listed kinds go on to ExportItems; any other kind logs and returns
        // without a request.
        if (folder.GetFolderKind() != FolderKind.InboxMail && folder.GetFolderKind() != FolderKind.Mail && folder.GetFolderKind() != FolderKind.SentItems)
        {
            log.Debug("Not processing mail folder");
            return;
        }
        ExportItems(Stats);
    }

    /// <summary>
    /// Export calendar from the folder
    /// </summary>
    /// <param name="Stats"></param>
    public void ExportCalendar(UserStatistics Stats)
    {
        if (folder.GetFolderKind() != FolderKind.Calendar && folder.GetFolderKind() != FolderKind.CalendarMain)
        {
            log.Debug("Not processing calendar folder");
            return;
        }
        // The preparer is built with the same folder and import name, and PopulateCalendarItemUrl
        // runs before ExportItems starts paging that folder.
        CalendarFolderPreparer exporter = new CalendarFolderPreparer(this.config, folder, importName);
        exporter.PopulateCalendarItemUrl();
        ExportItems(Stats);
    }

    /// <summary>
    /// Returns the full outer XML of every PidTagEntryId element in the response, in document
    /// order; other elements are passed over. A response without such elements gives an empty list.
    /// </summary>
    List<string> GetItems(String inputXml )
    {
        XmlReader xReader = StringUtil.GetReader(inputXml);   
        List<string> items;
        items = new List<string>();
        // MoveToContent skips any prolog and stops on the root, and the first Read then moves past
        // the root into its children.
        xReader.MoveToContent();
        while (xReader.Read())
        {
            if (xReader.NodeType == XmlNodeType.Element)
            {
                // ReadOuterXml leaves the reader on the node after the element. This inner loop
                // collects a directly following PidTagEntryId without another Read; otherwise the
                // outer Read would step past that sibling and lose it.
                while (xReader.NodeType == XmlNodeType.Element && xReader.Name.Equals("PidTagEntryId"))
                {
                    items.Add(xReader.ReadOuterXml());
                }
            }
        }
        return items;
    }

    /// <summary>
    /// Exports Task from the folder
    /// </summary>
    /// <param name="Stats"></param>
    public void ExportTasks(UserStatistics Stats)
    {
        if (folder.GetFolderKind() != FolderKind.Tasks)
        {
            log.Debug("Not processing task folder");
            return;
        }

        // Pages by ten from 1: a count of 25 gives i = 1, 11, 21. A count of 0 or less sends no
        // request.
        for (int i = 1; i < (folder.GetCount())+1; i = i + 10)
        {
            // The "&" separator assumes the folder path already carries a query string. limit
            // receives i + 9, so it is 10, 20, 30 for the pages above.
            string url = folder.GetPath() + "&start=" + i + "&limit=" + (i + 9);
            log.Debug(" List Item URL  : " + url );
            try
            {
                List<string> items;
                string response = httpClient.MakeGetRequest(url, "text/xml", ScalixUserExporter.GetScalixUser(config), config.ScalixPassword, true, 0, null);
                items = GetItems(response);
                log.Debug(items);

            }
            catch (Exception extpr)
            {
                // The failure is recorded against the page URL with an Undefined type, and paging
                // continues with the next ten.
                ItemResult.RecordItemExportFailure(this.config, url, importName, MessageType.Undefined, extpr.Message, Stats);
                log.Warn("Failure Exporting url  : " + url + " Failure is  : "+ extpr.Message  );
            }
        }
    }

    /// <summary>
    /// Exports Contacts or Groups from the folder
    /// </summary>
    /// <param name="Stats"></param>
    /// <param name="exportContacts">true exports the contacts, false exports the groups</param>
    public void ExportContacts(UserStatistics Stats , bool exportContacts )
    {
        // Same ten-per-page paging as ExportItems, but with no folder-kind check, so the caller
        // must pass a contacts folder.
        for (int i = 1; i < (folder.GetCount()) + 1; i = i + 10)
        {
            string url = folder.GetPath() + "&start=" + i + "&limit=" + (i + 9);
            log.Debug(" List Item URL  : " + url);
            List<string> items;
            try
            {
                string response = httpClient.MakeGetRequest(url, "text/xml", ScalixUserExporter.GetScalixUser(config), config.ScalixPassword, true, 0, null);
                items = GetItems(response);
            }
            catch (Exception extpr)
            {
                ItemResult.RecordItemExportFailure(this.config, url, importName, MessageType.Undefined, extpr.Message, Stats);
                log.Warn("Failure Exporting url  : " + url + " Failure is  : " + extpr.Message );
                // Skipping to the next page is required here, because items is unassigned when the
                // request or the parse failed.
                continue;
            }

            foreach (string itemInfoXML in items)
            {
                MemoryUtils.FlushMemory(false);
                // Checked once per item. The plain Exception is thrown outside the per-item try
                // blocks, so it ends the whole export.
                if (Controller.Stop)
                {
                    throw new Exception("Stop request in teh Controller class");  
                }
                ContactItemExporter contactItem = new ContactItemExporter(this.config, itemInfoXML, userConfig, httpClient);
                // An item whose XML cannot be extracted is logged and dropped, with no result
                // record and no statistics change.
                try
                {
                    contactItem.ProcessExtractItem();
                }
                catch (Exception unexpected)
                {
                    log.Error("Failed to get itemInfo from XML: " + unexpected.Message);
                    continue; // skip this message, it can't be salvaged
                }

                // InstantMessage items are skipped with only a debug log and no result record.
                if (contactItem.MessageType == MessageType.InstantMessage)
                {
                    log.Debug("Skipping database Item");
                }
                else if ((!exportContacts || contactItem.MessageType != MessageType.Group) && (exportContacts || contactItem.MessageType != MessageType.Contact))
                {
                    ItemResultExport itemResult = new ItemResultExport(this.config, importName);
 
                    try
                    {
                        // A null id leaves the item unrecorded; continue inside the try still
                        // moves on to the next item.
                        if (contactItem.MessageId == null)
                        {
                            continue;
                        }

                        string emlEntryId = contactItem.MessageId;  
                        // The same entry id on another page, or from another exporter that shares
                        // the set, is skipped silently.
                        if (!resultCheck.Add(emlEntryId))
                        {
                            continue;  
                        }

                        #region Check if the item has already been migrated
                        // A success already stored in migration history saves an already-migrated
                        // result and skips the export itself.
                        if (MigrationHistoryManager.HadHistoryResult(config, importName, emlEntryId))
                        {
                            log.Debug("EntryId '" + emlEntryId + "' was already registered as a success");
                            ItemResult.SaveAlreadyMigratedResult(config, Stats, emlEntryId, importName,  contactItem.MessageType , isMigratedPreviously: true, migratedPreviouslyInThisExecution: true , details: "Already processed previously" );               
                            continue;
                        }
                        #endregion

                        itemResult.Id = emlEntryId;
                        itemResult.UserId = importName;

                        if (contactItem.MessageType == MessageType.Contact)
                        {
                            itemResult.DetailedType = MessageType.Contact.ToString(); 
                        }
                        else if (contactItem.MessageType == MessageType.Group)
                        {
                            itemResult.DetailedType = MessageType.Group.ToString();
                        }

                        bool uploadEmail = true;
                        // Contacts are exported only when the user configuration enables them and
                        // this call is exporting contacts. An item already processed gets code 201
                        // and is still saved and counted as a success, because uploadEmail stays
                        // true.
                        if (contactItem.MessageType == MessageType.Contact && userConfig.ProcessContacts && exportContacts)
                        {
                            if (!contactItem.ItemHasBeenProcessed(importName))
                            {
                                if (contactItem.ProcessExtractContact())
                                {
                                    itemResult.Details = string.Format("Contact '{0}' was exported", contactItem.Contact.DisplayName);
                                    contactItem.Save(Stats, true);
                                }
                                else
                                {
                                    // When extraction reports false, no result is saved and no
                                    // counter changes for this contact.
                                    uploadEmail = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Item has already been migrated previously";
                            }

                            if (uploadEmail)
                            {
                                itemResult.Save(true);
                                Stats.ContactExportSuccess++;
                            }
                        }
                        else if (contactItem.MessageType == MessageType.Group && userConfig.ProcessContacts && !exportContacts)
                        {
                            if (!contactItem.ItemHasBeenProcessed(importName))
                            {
                                if (contactItem.ProcessExtractGroup())
                                {
                                    itemResult.Details = string.Format("Contact '{0}' was exported", contactItem.Group.Name);
                                    contactItem.Save(Stats, true);
                                }
                                else
                                {
                                    uploadEmail = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Item has already been migrated previously";
                            }

                            if (uploadEmail)
                            {
                                itemResult.Save(true);
                                Stats.GroupExportSuccess++;
                            }
                        }
                    }
                    catch (ImportThreadException)
                    {
                        // It means stop execution request , just bummer up
                        throw;
                    }
                    catch (Exception exception)
                    {
                        // Failures are counted by the item's type, then saved as code 500 with the
                        // exception message. Types other than contact and group change no counter.
                        if (contactItem.MessageType == MessageType.Contact)
                        {
                            Stats.ContactExportFailure++;
                        }
                        else if (contactItem.MessageType == MessageType.Group)
                        {
                            Stats.GroupExportFailure++;
                        }
                        itemResult.Code = 500;

                        itemResult.Reason = exception.Message;
                        itemResult.Save(true);
                        log.Warn(exception, "Failed to export entryID=" + contactItem.MessageId + " from PResults ");
                    }

                }
            }
        }
    }

    /// <summary>
    /// Exports the mail and calendar items of the folder
    /// </summary>
    /// <param name="Stats"></param>
    void ExportItems(UserStatistics Stats)
    {
        // ExportItems uses the same ten-per-page loop, but checks available memory before each
        // page request and uses the page URL as context.
        for (int i = 1; i < (folder.GetCount()) + 1; i = i + 10)
        {
            string url = folder.GetPath() + "&start=" + i + "&limit=" + (i + 9);
            MemoryUtils.CheckMemoryAvailableToPerformOperation(config, log, url);
            log.Debug(" List Item URL  : " + url);
            List<string> items;
            try
            {
                string itemResponse;
                itemResponse = httpClient.MakeGetRequest(url, "text/xml", ScalixUserExporter.GetScalixUser(config), config.ScalixPassword, true, 0, null);
                // The raw listing is logged only when TraceScalixFolderRequests is on, because
                // whole responses can be large.
                if (config.TraceScalixFolderRequests)
                    log.Debug("Response is : " + itemResponse);
                items = GetItems(itemResponse);
            }
            catch (Exception extpr)
            {
                ItemResult.RecordItemExportFailure(this.config, url, importName, MessageType.Undefined, extpr.Message, Stats);
                log.Warn("Failure Exporting url  : " + url + " Failure is  : " + extpr.Message);
                continue;
            }

            foreach (string itemInfoXml in items)
            {
                MemoryUtils.FlushMemory(false);
                if (Controller.Stop)
                {
                    throw new Exception("Stop request in teh Controller class");
                }
                // The mail exporter also receives the folder owner and kind, which ExportContacts
                // does not pass to its item exporter.
                MailItemExporter mailItem = new MailItemExporter(this.config, itemInfoXml, userConfig, folder.GetOwner(), folder.GetFolderKind(), httpClient);
                try
                {
                    mailItem.ProcessExtractItem();
                }
                catch (Exception unexpected)
                {
                    log.Error("Failed to get itemInfo from XML: " + unexpected.Message);
                    continue; // skip this message, it can't be salvaged
                }
                if (mailItem.MessageType == MessageType.InstantMessage)
                {
                    log.Debug("Skipping database Item");
                }
                else
                {
                    string emlEntryId = mailItem.MessageId;
                    // This memory check runs before the null-id check below, so it can receive a
                    // null id as its context.
                    MemoryUtils.CheckMemoryAvailableToPerformOperation(config, log, emlEntryId);
                    ItemResultExport itemResult = new ItemResultExport(this.config, importName);

                    try
                    {
                        if (mailItem.MessageId == null)
                        {
                            continue;
                        }

                        #region Check if the EntryId is already added
                        if (!resultCheck.Add(emlEntryId))
                        {
                            continue;
                        }
                        #endregion

                        #region Check if the item has already been migrated
                        if (MigrationHistoryManager.HadHistoryResult(config, importName, emlEntryId))
                        {
                            log.Debug("EntryId '" + emlEntryId + "' was already registered as a success");
                            ItemResult.SaveAlreadyMigratedResult(config, Stats, emlEntryId, importName, mailItem.MessageType, isMigratedPreviously: true, migratedPreviouslyInThisExecution: true, details: "Already processed previously");
                            continue;
                        }
                        #endregion

                        itemResult.Id = emlEntryId;
                        itemResult.UserId = importName;

                        if (mailItem.MessageType == MessageType.Message)
                        {
                            itemResult.DetailedType = MessageType.Message.ToString();
                        }
                        else if (mailItem.MessageType == MessageType.CalendarItem)
                        {
                            itemResult.DetailedType = MessageType.CalendarItem.ToString();
                        }

                        bool uploadEmail = true;
                        // A mail message counts as exported only if extraction succeeds and Save
                        // returns true; either failure leaves the item without a result record or
                        // counter. An item already processed gets code 201 and still counts as a
                        // success.
                        if (mailItem.MessageType == MessageType.Message && userConfig.ProcessMail)
                        {
                            if (!mailItem.ItemHasBeenProcessed(importName))
                            {
                                if (mailItem.ProcessExtractMail(Stats))
                                {
                                    if (mailItem.EmailMessage != null)
                                    {
                                        itemResult.Details = string.Format("CalendarItem '{0}' with Start '{1}'", mailItem.EmailMessage.EmailDate, mailItem.EmailMessage.Subject);
                                    }
                                    if (!mailItem.Save(Stats, true))
                                    {
                                        uploadEmail = false;
                                    }
                                }
                                else
                                {
                                    uploadEmail = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Item has already been migrated previously";
                            }

                            if (uploadEmail)
                            {
                                itemResult.Save(true);
                                Stats.EmailExportSuccess++;
                                // The import monitor is optional. When it is present, it receives
                                // each successfully exported message id with its original size.
                                if (importMonitor != null)
                                {
                                    importMonitor.CheckImport(emlEntryId, mailItem.OriginalSize, Stats, MessageType.Message);
                                }
                            }
                        }
                        else if (mailItem.MessageType == MessageType.CalendarItem && userConfig.ProcessCalendar)
                        {
                            if (!mailItem.ItemHasBeenProcessed(importName))
                            {
                                if (mailItem.ProcessScalixCalendar())
                                {
                                    if (mailItem.AppointmentMessage != null)
                                    {
                                        itemResult.Details = string.Format("CalendarItem '{0}' with Start '{1}'", mailItem.AppointmentMessage.StartDate, mailItem.AppointmentMessage.Title);
                                    }
                                    mailItem.Save(Stats, true);
                                }
                                else
                                {
                                    uploadEmail = false;
                                }
                            }
                            else
                            {
                                itemResult.Code = 201;
                                itemResult.Reason = "Item has already been migrated previously";
                            }

                            if (uploadEmail)
                            {
                                itemResult.Save(true);
                                Stats.AppointmentExportSuccess++;
                            }
                        }
                    }
                    catch (ImportThreadException)
                    {
                        // It means stop execution request , just bummer up
                        throw;
                    }
                    catch (Exception exception)
                    {
                        // Only message and calendar failures change a counter. SaveItemError
                        // builds the failure record here, where ExportContacts sets the code 500
                        // fields inline.
                        if (mailItem.MessageType == MessageType.Message)
                        {
                            Stats.EmailExportFailure++;
                        }
                        else if (mailItem.MessageType == MessageType.CalendarItem)
                        {
                            Stats.AppointmentExportFailure++;
                        }
                        ItemExporterBase.SaveItemError(itemResult, importName, emlEntryId, mailItem.MessageType, exception);
                    }

                }
            }
        }
    }
}
