/*
 * Imports three kinds of stored per-mailbox settings into an Exchange mailbox through
 * exchangeService: out-of-office replies, email signatures and delegates. Each public method
 * forwards to a worker with a caller-type label that appears in log lines and result labels. Every
 * worker follows the same path: read the stored entry IDs for the source user, load each entry,
 * build the Exchange object, send it, then record the item. A sent item gets a 200 result plus a
 * history record, and a throwing item gets a 500 result while the loop moves on. Signatures are
 * written as string keys in the "OWA.UserOptions" user configuration, using EnsureUserConfigValue
 * to add or overwrite each key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = Independentsoft.Exchange.UserConfiguration;

internal sealed class ExchangeSettingsImporter : MigrationItemBase
{
    #region Private Static Fields

    /// <summary>
    /// The logger uses the MigrationProcessor name rather than this class's name, so its lines are
    /// grouped under that logger in the NLog configuration.
    /// </summary>
    private static readonly Logger logger = LogManager.GetLogger("mireza.Migration.ExchangeWS.MigrationProcessor");

    #endregion

    #region Private Fields

    /// <summary>
    /// Every push to the target mailbox goes through this service.
    /// </summary>
    private readonly ExchangeService exchangeService;
    /// <summary>
    /// Read only by delegate import, where its ImportName gives the mailbox that receives the
    /// delegates.
    /// </summary>
    private readonly mireza.Migration.Core.UserConfiguration authenticationUser;
    /// <summary>
    /// Supplies the root folder ID under which the signature user configuration is named.
    /// </summary>
    private readonly FolderMapper folderMapper;

    #endregion

    #region Constructors

    public ExchangeSettingsImporter(mireza.Migration.Core.Configuration configuration, ExchangeService exchangeService, FolderMapper folderMapper, mireza.Migration.Core.UserConfiguration authenticationUser) : base(configuration)
    {
        this.exchangeService = exchangeService;
        this.folderMapper = folderMapper;
        this.authenticationUser = authenticationUser;
    }

    #endregion

    #region Public Methods

    public void ImportSignatures(UserStatistics currentUserStatistics, string sourceEmailAddress)
    {
        ImportSignatureItems(currentUserStatistics, sourceEmailAddress, "ImportEmailSignatures");
    }

    public void ImportDelegates(UserStatistics currentUserStatistics, string sourceEmailAddress)
    {
        ImportDelegateItems(currentUserStatistics, sourceEmailAddress, "ImportRolesMail");
    }

    /// <summary>
    /// Unlike the signature and delegate imports, this writes to an explicit target address.
    /// </summary>
    public void ImportOutOfOffice(UserStatistics currentUserStatistics, string sourceEmailAddress, string targetEmailAddress)
    {
        ImportOutOfOffice(currentUserStatistics, sourceEmailAddress, targetEmailAddress, "ImportOutOfOfficeSettings");
    }

    private void ImportOutOfOffice(UserStatistics currentUserStatistics, string sourceEmailAddress, string targetEmailAddress, string callerType)
    {
        logger.Debug("Called with source: " + callerType);
        try
        {
            // Only the IDs are fetched here, and each full entry is loaded on its own in the loop.
            var items = DbAccessFactory.Create(MigrationConfig, typeof(InternalOutOfOffice), sourceEmailAddress, true, false).GetEntries("GetIds", sourceEmailAddress);
            logger.Debug($"-> Importing {items.Length}");

            foreach (var item in items)
            {
                // A new entry object is made per ID, so no field can carry over from the previous
                // load.
                var entry = new InternalOutOfOffice(MigrationConfig) { UserId = sourceEmailAddress };

                // An entry that fails to load is skipped without any result or history record.
                if (entry.Load(item.Id))
                {
                    logger.Debug("->Loaded " + item.Id + " for import");

                    try
                    {
                        // A missing start time means the reply starts now. A value that is not a
                        // date string is read as epoch milliseconds, and a non-numeric one makes
                        // Int64.Parse throw, which produces a 500 result for this item.
                        DateTime startDateTime = DateTime.Now;
                        if (!string.IsNullOrEmpty(entry.StartTime))
                        {
                            if (!DateTime.TryParse(entry.StartTime, out startDateTime))
                            {
                                startDateTime = DateTimeUtility.FromEpochMilliseconds(Int64.Parse(entry.StartTime));
                            }
                        }

                        // A missing end time defaults to 14 days after the start. With no times
                        // stored at all, the reply runs from now for 14 days. A failed TryParse
                        // sets endDateTime to its default value, but the epoch fallback replaces
                        // it.
                        DateTime endDateTime = startDateTime.AddDays(14);
                        if (!string.IsNullOrEmpty(entry.EndTime))
                        {
                            if (!DateTime.TryParse(entry.EndTime, out endDateTime))
                            {
                                endDateTime = DateTimeUtility.FromEpochMilliseconds(Int64.Parse(entry.EndTime));
                            }
                        }

                        // Empty language strings are passed as null, and a null language from the
                        // entry also stays null.
                        var oof = new Independentsoft.Exchange.OutOfOffice
                        {
                            ExternalReply = new ReplyBody(entry.ExternalReply, entry.ExternalReplyLanguage != string.Empty ? entry.ExternalReplyLanguage : null),
                            InternalReply = new ReplyBody(entry.InternalReply, entry.InternalReplyLanguage != string.Empty ? entry.InternalReplyLanguage : null),
                            Duration = new TimeDuration(startDateTime, endDateTime),
                            ExternalAudience = entry.Audience,
                            State = entry.State
                        };

                        exchangeService.SetOutOfOffice(oof, targetEmailAddress, 0);
                        logger.Debug("OOiO Saved");

                        // The result label uses the internal reply language cut to 64 characters
                        // plus "...". A null language leaves the label text after the caller type
                        // empty.
                        ItemResult.SaveOtherImportResult(MigrationConfig, currentUserStatistics, item.Id, sourceEmailAddress, string.Format("{0}: {1}", callerType, entry.InternalReplyLanguage?.Length > 64 ? entry.InternalReplyLanguage.Substring(0, 64) + "..." : entry.InternalReplyLanguage), null, 200);
                        MigrationHistoryManager.SaveHistoryResult(MigrationConfig, sourceEmailAddress, item.Id, string.Empty, MessageType.Email);
                    }
                    catch (Exception ex)
                    {
                        // Only one level of inner exception is added to the message.
                        string exmessage = ex.Message;
                        if (ex.InnerException != null)
                            exmessage = exmessage + Environment.NewLine + ex.InnerException.Message;

                        logger.Warn(ex, "->" + exmessage);
                        ItemResult.SaveOtherImportResult(MigrationConfig, currentUserStatistics, item.Id, sourceEmailAddress, string.Format("{0}: {1}", callerType, entry.InternalReplyLanguage?.Length > 64 ? entry.InternalReplyLanguage.Substring(0, 64) + "..." : entry.InternalReplyLanguage), new Exception(exmessage), 500);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reached when the ID lookup fails or when something outside the per-item try throws,
            // such as Load. The remaining items are then abandoned and no result is saved for
            // them.
            logger.Warn(ex, $"->Importing {callerType} Failed {ex.Message}");
        }
    }

    /// <summary>
    /// Adds or overwrites a single-string dictionary entry, matched by exact, case-sensitive
    /// comparison of the first key value. Keys with no values are never matched. Only the first
    /// match is changed. For example, with "signaturetext" holding "old", a call with "new"
    /// replaces that value, while an absent "signaturehtml" is appended as a new String entry.
    /// </summary>
    void EnsureUserConfigValue(IList<UserConfigurationDictionaryEntry> entries, string key, string value)
    {
        string modeKey = key;
        // The search runs over a copy, while Add below changes the caller's list itself.
        var modeEntry = entries
            .ToList()
            .FirstOrDefault(id => id.Key.Values.Any() && id.Key.Values[0] == modeKey);

        if (modeEntry == null)
        {
            modeEntry = new UserConfigurationDictionaryEntry(
                new UserConfigurationDictionaryKey(
                    UserConfigurationDictionaryObjectType.String,
                    new[] { modeKey }),
                new UserConfigurationDictionaryValue(
                    UserConfigurationDictionaryObjectType.String,
                    new[] { value }));
            entries.Add(modeEntry);
        }
        else
        {
            modeEntry.Value = new UserConfigurationDictionaryValue(
                UserConfigurationDictionaryObjectType.String,
                new[] { value });
        }
    }

    protected void ImportSignatureItems(UserStatistics currentUserStatistics, string sourceEmailAddress, string callerType)
    {
        // For the Other import platform the method does nothing and does not log.
        if (MigrationConfig.MigrationPlatformImport != MigrationPlatformImport.Other)
        {
            logger.Debug("Called with source: " + callerType);
            try
            {
                var items = DbAccessFactory.Create(MigrationConfig, typeof(InternalSignature), sourceEmailAddress, true, false).GetEntries("GetIds", sourceEmailAddress);
                logger.Debug($"-> Importing {items.Length}");

                foreach (var item in items)
                {
                    var entry = new InternalSignature(MigrationConfig) { UserId = sourceEmailAddress };

                    if (entry.Load(item.Id))
                    {
                        logger.Debug("->Loaded " + item.Id + " for import");

                        try
                        {
                            bool create = false;
                            // The configuration is fetched again for every item. If none is
                            // returned, a new one is built and created instead of updated.
                            var config = exchangeService.GetUserConfiguration(0);
                            if (config == null)
                            {
                                config = new UserConfiguration(new UserConfigurationName("OWA.UserOptions", (FolderId)folderMapper.GetStandardFolderId(StandardFolder.Root)));
                                create = true;
                            }
                            else
                            {
                                // The name is reset on an existing configuration too, so both
                                // branches end up naming it "OWA.UserOptions" under the root
                                // folder.
                                config.Name = new UserConfigurationName("OWA.UserOptions", (FolderId)folderMapper.GetStandardFolderId(StandardFolder.Root));
                            }

                            config.ItemId = null;
                            // With no HTML signature stored, the plain text is used for the HTML
                            // key as well.
                            var html = string.IsNullOrEmpty(entry.HtmlSignature) ? entry.Value : entry.HtmlSignature;
                            // Every item writes these same three keys, so with several stored
                            // signatures the values from the last processed item are the ones left
                            // in place.
                            EnsureUserConfigValue(config.Entries, "signaturetext", entry.Value);
                            EnsureUserConfigValue(config.Entries, "signaturehtml", html);
                            EnsureUserConfigValue(config.Entries, "newmessageautoaddsignature", entry.AutoAddSignature);

                            // Any entry without values, including ones that were already in the
                            // configuration, gets a single empty string. ToArray takes a snapshot
                            // before the entries are changed.
                            foreach (var day in config.Entries.ToArray().Where(day => day.Value.Values == null || day.Value.Values.Count == 0))
                            {
                                day.Value = new UserConfigurationDictionaryValue(
                                     UserConfigurationDictionaryObjectType.String,
                                     new[] { string.Empty });
                            }

                            if (create)
                            {
                                exchangeService.CreateUserConfiguration(config, 0);
                            }
                            else
                            {
                                exchangeService.UpdateUserConfiguration(config, 0);
                            }

                            logger.Debug("OOiO Saved");

                            ItemResult.SaveOtherImportResult(MigrationConfig, currentUserStatistics, item.Id, sourceEmailAddress, string.Format("{0}: {1}", callerType, entry.Value.Length > 64 ? entry.Value.Substring(0, 64) + "..." : entry.Value), null, 200);
                            MigrationHistoryManager.SaveHistoryResult(MigrationConfig, sourceEmailAddress, item.Id, string.Empty, MessageType.Email);
                        }
                        catch (Exception ex)
                        {
                            string exmessage = ex.Message;
                            if (ex.InnerException != null)
                                exmessage = exmessage + Environment.NewLine + ex.InnerException.Message;

                            logger.Warn(ex, "->" + exmessage);
                            ItemResult.SaveOtherImportResult(MigrationConfig, currentUserStatistics, item.Id, sourceEmailAddress, string.Format("{0}: {1}", callerType, entry.Value.Length > 64 ? entry.Value.Substring(0, 64) + "..." : entry.Value), new Exception(exmessage), 500);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, $"->Importing {callerType} Failed {ex.Message}");
            }
        }
    }

    protected void ImportDelegateItems(UserStatistics currentUserStatistics, string sourceEmailAddress, string callerType)
    {
        logger.Debug("Called with source: " + callerType);
        try
        {
            var items = DbAccessFactory.Create(MigrationConfig, typeof(InternalDelegateUser), sourceEmailAddress, true, false).GetEntries("GetIds", sourceEmailAddress);
            logger.Debug($"-> Importing {items.Length}");

            foreach (var item in items)
            {
                var entry = new InternalDelegateUser(MigrationConfig) { UserId = sourceEmailAddress };

                if (entry.Load(item.Id))
                {
                    logger.Debug("->Loaded " + item.Id + " for import");

                    try
                    {
                        var delegateEmailAddress = entry.Value;
                        // The domain rewrite only changes the local copy, so the result label
                        // below still shows the stored address.
                        DomainReplacer.ReplaceDomainAddreses(ref delegateEmailAddress, DomainReplacementType.Email, MigrationConfig);
                        var delegateUser = new DelegateUser(new UserId(delegateEmailAddress))
                        {
                            ViewPrivateItems = entry.ViewPrivateItems,
                            InboxFolderPermissionLevel = entry.InboxFolderPermissionLevel,
                            CalendarFolderPermissionLevel = entry.CalendarFolderPermissionLevel,
                            ContactsFolderPermissionLevel = entry.ContactsFolderPermissionLevel,
                            JournalFolderPermissionLevel = entry.JournalFolderPermissionLevel,
                            NotesFolderPermissionLevel = entry.NotesFolderPermissionLevel,
                            ReceiveCopiesOfMeetingMessages = entry.ReceiveCopiesOfMeetingMessages,
                            TasksFolderPermissionLevel = entry.TasksFolderPermissionLevel
                        };

                        // The delegate is set on the address built from the authentication user's
                        // import name and the import domain, not on sourceEmailAddress.
                        exchangeService.SetDelegate(delegateUser, AsUserEmailHelper.ImportExportAsEmailAddress(authenticationUser.ImportName, MigrationConfig.ImportDomain, false), 0);
                        logger.Debug("OOiO Saved");

                        ItemResult.SaveOtherImportResult(MigrationConfig, currentUserStatistics, item.Id, sourceEmailAddress, string.Format("{0}: {1}", callerType, entry.Value.Length > 64 ? entry.Value.Substring(0, 64) + "..." : entry.Value), null, 200);
                        MigrationHistoryManager.SaveHistoryResult(MigrationConfig, sourceEmailAddress, item.Id, string.Empty, MessageType.Email);
                    }
                    catch (Exception ex)
                    {
                        string exmessage = ex.Message;
                        if (ex.InnerException != null)
                            exmessage = exmessage + Environment.NewLine + ex.InnerException.Message;

                        logger.Warn(ex, $"->" + exmessage);
                        ItemResult.SaveOtherImportResult(MigrationConfig, currentUserStatistics, item.Id, sourceEmailAddress, string.Format("{0}: {1}", callerType, entry.Value.Length > 64 ? entry.Value.Substring(0, 64) + "..." : entry.Value), new Exception(exmessage), 500);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, $"->Importing {callerType} Failed {ex.Message}");
        }
    }

    #endregion
}
