/*
 * Pushes a user's stored signature and out-of-office settings into an Exchange mailbox. Both
 * imports follow the same shape. They load the database entries for the user, rebuild each loaded
 * entry into a library object and send it through the shared exchange service. Each entry then
 * gets a result record: status 200 on success, or 500 with the error. A history record is written
 * on success only. Out-of-office is sent with SetOutOfOffice, while the signature is written as
 * entries of a user configuration item that is either created or updated. Errors raised while
 * applying a loaded entry are caught, so later entries still run.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;
using MessageType = mireza.Migration.Core.MessageType;

/// <summary>
/// import internal processor
/// </summary>
internal sealed class UserItemImporter : CategoryAssignerBase
{
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(ResourceTextLookup.LookupString(-1681589300));
    private readonly ExchangeService exchangeService;
    private readonly mireza.Migration.Core.UserConfiguration userConfig;
    /// <summary>
    /// Supplies the root folder id that names the user configuration holding the signature.
    /// </summary>
    private readonly ExchangeFolderScanner folderScanner;
    /// <summary>
    /// Resolved from the DI container in the constructor. Receives a history record for each entry
    /// that is applied successfully.
    /// </summary>
    private readonly IMigrationHistoryWorkerManager historyManager;

    /// <summary>
    /// internal import
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="exchangeService"></param>
    /// <param name="folders"></param>
    /// <param name="_userConfig"></param>
    public UserItemImporter(Configuration configuration, ExchangeService exchangeService, ExchangeFolderScanner folders, mireza.Migration.Core.UserConfiguration _userConfig) : base(configuration)
    {
        this.exchangeService = exchangeService;
        folderScanner = folders;
        userConfig = _userConfig;
        historyManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
    }

    /// <summary>
    /// import signature
    /// </summary>
    /// <param name="report"></param>
    /// <param name="userEmail"></param>
    public void ImportSignature(IUserStatistics report, string userEmail)
    {
        // The looked-up text is only the item name shown in log lines and in the saved result
        // text.
        ApplySignature(report, userEmail, ResourceTextLookup.LookupString(-1681614433));
    }

    /// <summary>
    /// import out of office
    /// </summary>
    /// <param name="report"></param>
    /// <param name="userEmail"></param>
    /// <param name="mailbox"></param>
    public void ImportOutOfOffice(IUserStatistics report, string userEmail, string mailbox)
    {
        // Delegates with a fixed column label. The label is used only in log lines and in the
        // result text.
        ImportOutOfOffice(report, userEmail, mailbox, ResourceTextLookup.LookupString(-1681614189));
    }

    /// <summary>
    /// import out of office
    /// </summary>
    /// <param name="report"></param>
    /// <param name="userEmail"></param>
    /// <param name="mailbox"></param>
    /// <param name="oofColumn"></param>
    private void ImportOutOfOffice(IUserStatistics report, string userEmail, string mailbox, string oofColumn)
    {
        logger.Debug(ResourceTextLookup.LookupString(-1681614227), oofColumn);
        try
        {
            // Entries are looked up with the user's address. An exception here, or from Load
            // inside the loop, goes to the outer catch. That ends the import for this user with
            // only a warning and no saved result.
            TableEntry[] entries = DbAccessFactory.Create(configuration, typeof(InternalOutOfOffice), userEmail, true, false, false).GetEntries(ResourceTextLookup.LookupString(-1681630738), userEmail);
            logger.Debug(ResourceTextLookup.LookupString(-1681614264), entries.Length);
            foreach (TableEntry tableEntry in entries)
            {
                InternalOutOfOffice internalOutOfOffice = new InternalOutOfOffice(configuration) { UserId = userEmail };
                // Entries that fail to load are skipped without any log line or result.
                if (internalOutOfOffice.Load(tableEntry.Id))
                {
                    logger.Debug(ResourceTextLookup.LookupString(-1681614324), tableEntry.Id);
                    try
                    {
                        DateTime now = DateTime.Now;
                        // For StartTime, an empty value keeps the current local time. Text that
                        // DateTime.TryParse accepts is used as a date. Anything else is read as
                        // epoch milliseconds, and a non-numeric value makes long.Parse throw into
                        // the per-entry catch, which saves a 500 result.
                        if (!string.IsNullOrEmpty(internalOutOfOffice.StartTime) && !DateTime.TryParse(internalOutOfOffice.StartTime, out now))
                        {
                            now = DateTimeUtility.FromEpochMilliseconds(long.Parse(internalOutOfOffice.StartTime));
                        }

                        // The default end is 14 days after the resolved start. For example, an
                        // empty StartTime and EndTime give a window from now until two weeks from
                        // now. EndTime goes through the same parse fallbacks as StartTime.
                        DateTime date = now.AddDays(14);
                        if (!string.IsNullOrEmpty(internalOutOfOffice.EndTime) && !DateTime.TryParse(internalOutOfOffice.EndTime, out date))
                        {
                            date = DateTimeUtility.FromEpochMilliseconds(long.Parse(internalOutOfOffice.EndTime));
                        }
                        // An empty external reply falls back to the InternalReplyHtml text
                        // stripped to plain text, with null HTML treated as an empty string.
                        string externalReply = internalOutOfOffice.ExternalReply;
                        if (string.IsNullOrEmpty(externalReply))
                        {
                            externalReply = StringUtil.StripHtmlAgility(internalOutOfOffice.InternalReplyHtml ?? string.Empty, false);
                        }

                        string internalReply = internalOutOfOffice.InternalReply;
                        if (string.IsNullOrEmpty(internalReply))
                        {
                            internalReply = StringUtil.StripHtmlAgility(internalOutOfOffice.InternalReplyHtml ?? string.Empty, false);
                        }

                        // An empty language string becomes null, and null stays null. Audience and
                        // State are cast by numeric value, so the stored numbers must line up with
                        // the library enums.
                        OutOfOffice outOfOffice = new OutOfOffice
                        {
                            ExternalReply = new ReplyBody(externalReply, !(internalOutOfOffice.ExternalReplyLanguage == string.Empty) ? internalOutOfOffice.ExternalReplyLanguage : null),
                            InternalReply = new ReplyBody(internalReply, !(internalOutOfOffice.InternalReplyLanguage == string.Empty) ? internalOutOfOffice.InternalReplyLanguage : null),
                            Duration = new global::Independentsoft.Exchange.TimeDuration(now, date),
                            ExternalAudience = (global::Independentsoft.Exchange.ExternalAudience)internalOutOfOffice.Audience,
                            State = (global::Independentsoft.Exchange.OutOfOfficeState)internalOutOfOffice.State
                        };

                        exchangeService.SetOutOfOffice(outOfOffice, mailbox, 0);
                        logger.Debug(ResourceTextLookup.LookupString(-1681613860));

                        // The result text is the column label plus the internal reply language.
                        // The language is cut to 64 characters plus a suffix when longer, so a
                        // 70-character value keeps 64. A null value passes through, because the
                        // null-conditional comparison is false.
                        ItemResult.SaveOtherImportResult(configuration, report, tableEntry.Id, userEmail, string.Format(ResourceTextLookup.LookupString(-1681613947), oofColumn, (internalOutOfOffice.InternalReplyLanguage?.Length > 64 ? internalOutOfOffice.InternalReplyLanguage.Substring(0, 64) + ResourceTextLookup.LookupString(-1681613932) : internalOutOfOffice.InternalReplyLanguage)), null, 200);
                        // History is written only on this success path, with empty text,
                        // MessageType.None and a size of 0.
                        historyManager.SaveHistoryResult(configuration, userEmail, tableEntry.Id, string.Empty, MessageType.None, 0L, 200);
                    }
                    catch (Exception ex) { 
                        // Only one level of inner exception is appended to the message.
                        string errorMessage = ex.Message;
                        if (ex.InnerException != null)
                        {
                            errorMessage = errorMessage + ResourceTextLookup.LookupString(-1681641704) + ex.InnerException.Message;
                        }

                        logger.Warn(ex, ResourceTextLookup.LookupString(-1681613922), errorMessage);

                        // A failure records the same result text with status 500 and the combined
                        // message wrapped in an importer exception.
                        ItemResult.SaveOtherImportResult(configuration, report, tableEntry.Id, userEmail, string.Format(ResourceTextLookup.LookupString(-1681613947), oofColumn, (internalOutOfOffice.InternalReplyLanguage?.Length > 64 ? internalOutOfOffice.InternalReplyLanguage.Substring(0, 64) + ResourceTextLookup.LookupString(-1681613932) : internalOutOfOffice.InternalReplyLanguage)), new ExchangeWSImporterException(errorMessage), 500);
                    }
                }
            }
        }
        catch (Exception ex2)
        {
            logger.Warn(ex2, ResourceTextLookup.LookupString(-1681614000), oofColumn, ex2.Message);
        }
    }

    /// <summary>
    /// import signature
    /// </summary>
    /// <param name="report"></param>
    /// <param name="userEmail"></param>
    /// <param name="itemName"></param>
    protected void ApplySignature(IUserStatistics report, string userEmail, string itemName)
    {
        // Signatures are not imported at all when the import platform is PublicFolder.
        if (configuration.MigrationPlatformImport != MigrationPlatformImport.PublicFolder)
        {
            logger.Debug(ResourceTextLookup.LookupString(-1681614227), itemName);
            try
            {
                // Same per-user lookup and same split between per-entry and whole-import failures
                // as the out-of-office import.
                TableEntry[] entries = DbAccessFactory.Create(configuration, typeof(InternalSignature), userEmail, true, false, false).GetEntries(ResourceTextLookup.LookupString(-1681630738), userEmail);
                logger.Debug(ResourceTextLookup.LookupString(-1681614078), entries.Length);
                foreach (TableEntry tableEntry in entries)
                {
                    InternalSignature internalSignature = new InternalSignature(configuration) { UserId = userEmail };
                    if (internalSignature.Load(tableEntry.Id))
                    {
                        logger.Debug(ResourceTextLookup.LookupString(-1681613628), tableEntry.Id);
                        try
                        {
                            bool isNew = false;
                            // If no configuration exists, a new one is built under the root
                            // folder. isNew decides between Create and Update below.
                            UserConfiguration userConfiguration = exchangeService.GetUserConfiguration(0);
                            if (userConfiguration == null)
                            {
                                userConfiguration = new UserConfiguration(new UserConfigurationName(ResourceTextLookup.LookupString(-1681643993), folderScanner.GetStandardFolderId(StandardFolder.Root)));
                                isNew = true;
                            }
                            else
                            {
                                // An existing configuration is given the same fixed name and root
                                // folder, so both branches address the same configuration item.
                                userConfiguration.Name = new UserConfigurationName(ResourceTextLookup.LookupString(-1681643993), folderScanner.GetStandardFolderId(StandardFolder.Root));
                            }

                            // The item id is cleared on both new and fetched configurations before
                            // the entries are written.
                            userConfiguration.ItemId = null;
                            // The HTML signature wins when present. Otherwise the plain Value is
                            // written to both text entries.
                            string value = string.IsNullOrEmpty(internalSignature.HtmlSignature) ? internalSignature.Value : internalSignature.HtmlSignature;
                            SetEntry(userConfiguration.Entries, ResourceTextLookup.LookupString(-1681614840), internalSignature.Value);
                            SetEntry(userConfiguration.Entries, ResourceTextLookup.LookupString(-1681614820), value);
                            SetEntry(userConfiguration.Entries, ResourceTextLookup.LookupString(-1681614352), internalSignature.AutoAddSignature);
                            // Every entry left with null or no values gets a single empty string
                            // value before sending. This includes entries that came with the
                            // fetched configuration. ToArray iterates a snapshot of the list.
                            foreach (UserConfigurationDictionaryEntry item in (from v in userConfiguration.Entries.ToArray<UserConfigurationDictionaryEntry>()
                                                                               where v.Value.Values == null || v.Value.Values.Count == 0
                                                                               select v))
                            {
                                item.Value = new UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType.String, new List<string>
                                {
                                    string.Empty
                                });
                            }

                            // isNew is true only when GetUserConfiguration returned null, so a
                            // fetched configuration is always updated rather than created again.
                            if (isNew)
                            {
                                exchangeService.CreateUserConfiguration(userConfiguration, 0);
                            }
                            else
                            {
                                exchangeService.UpdateUserConfiguration(userConfiguration, 0);
                            }

                            logger.Debug(ResourceTextLookup.LookupString(-1681613860));
                            // The result text uses the plain signature Value, truncated to 64
                            // characters plus a suffix when longer.
                            ItemResult.SaveOtherImportResult(configuration, report, tableEntry.Id, userEmail, string.Format(ResourceTextLookup.LookupString(-1681613947), itemName, (internalSignature.Value.Length > 64 ? internalSignature.Value.Substring(0, 64) + ResourceTextLookup.LookupString(-1681613932) : internalSignature.Value)), null, 200);
                            historyManager.SaveHistoryResult(configuration, userEmail, tableEntry.Id, string.Empty, MessageType.None, 0L, 200);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = ex.Message;
                            if (ex.InnerException != null)
                            {
                                errorMessage = errorMessage + ResourceTextLookup.LookupString(-1681641704) + ex.InnerException.Message;
                            }

                            logger.Warn(ex, ResourceTextLookup.LookupString(-1681613922), errorMessage);
                            ItemResult.SaveOtherImportResult(configuration, report, tableEntry.Id, userEmail, string.Format(ResourceTextLookup.LookupString(-1681613947), itemName, (internalSignature.Value.Length > 64 ? internalSignature.Value.Substring(0, 64) + ResourceTextLookup.LookupString(-1681613932) : internalSignature.Value)), new ExchangeWSImporterException(errorMessage), 500);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                logger.Warn(ex2, ResourceTextLookup.LookupString(-1681614000), itemName, ex2.Message);
            }
        }
    }

    /// <summary>
    /// add entries
    /// </summary>
    /// <param name="entries"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    private void SetEntry(IList<UserConfigurationDictionaryEntry> entries, string key, string value)
    {
        // The match is the first entry whose key has at least one value and whose first key value
        // equals key, compared case-sensitively. Later entries with the same key are left
        // untouched.
        UserConfigurationDictionaryEntry userConfigurationDictionaryEntry = (from v in entries.ToArray<UserConfigurationDictionaryEntry>()
                                                                            where v.Key.Values.Any() && v.Key.Values[0] == key
                                                                            select v).FirstOrDefault<UserConfigurationDictionaryEntry>();
        if (userConfigurationDictionaryEntry == null)
        {
            // A missing key gets a new string-typed entry with a one-element value, appended at
            // the end of the list.
            userConfigurationDictionaryEntry = new UserConfigurationDictionaryEntry(new UserConfigurationDictionaryKey(UserConfigurationDictionaryObjectType.String, new List<string>
                {
                    key
                }), new UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType.String, new List<string>
            {
                value
            }));
            entries.Add(userConfigurationDictionaryEntry);
            return;
        }

        // An existing entry keeps its key. Only its value is replaced with a one-element string
        // list, which drops any earlier values or value type.
        userConfigurationDictionaryEntry.Value = new UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType.String, new List<string>
            {
                value
            });
    }
}
