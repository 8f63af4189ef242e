/*
 * Copies one user's stored mail settings into Gmail for a target alias: filters, signatures, IMAP,
 * POP, forwarding, delegates, nicknames and out-of-office replies, in that order. For each
 * category it queries the stored entries for the user, loads each into a fresh item object and
 * passes it to a Google service call. Each item's outcome is recorded as an import result with
 * status 200 or 500. A successful item also gets a history entry. A failing item is logged and
 * skipped. A failure outside the per-item handling ends only that category, and later categories
 * still run.
 */
using mireza.Migration.Core;
using mireza.Common;
using NLog;
using System;
using Google.GData.Client;
using Google.GData.Apps;
using Google.Apis.Gmail.v1;
using Google.Apis.Admin.Directory.directory_v1;

namespace mireza.Migration.Google
{
    internal class GMailUserItemImporter : GMailBase
    {
        private readonly GMailSettingsService _gmailSettingsService;
        /// <summary>
        /// Used only for nicknames; every other category, out-of-office included, goes through the
        /// settings service above.
        /// </summary>
        private readonly GoogleAdminService _gmailService;

        /// <summary>
        /// The user id is kept in _userId, which every entry query and loaded item is keyed on.
        /// </summary>
        public GMailUserItemImporter(Configuration configuration, string userId,
            GMailSettingsService gmailSettingsService,
            GoogleAdminService gmailService) : base(configuration)
        {
            _userId = userId;
            _gmailSettingsService = gmailSettingsService;
            _gmailService = gmailService;
        }

        private static Logger _log = LogManager.GetLogger("GMailUserItemImporter");

        /// <summary>
        /// Each category call handles its own exceptions, so one failing category never prevents
        /// the ones after it. The alias is the Gmail address every service call is made against.
        /// </summary>
        public void ProcessUserItems(UserStatistics userStatistics, UserConfiguration userConfiguration, string alias)
        {
            ProcessSettingItems<InternalFilter>(newFilter, userStatistics, alias, (EmailSettingsServiceCall)_gmailSettingsService.AddFilter, "Filters");
            ProcessSettingItems<InternalSignature>(newSignature, userStatistics, alias, (EmailSettingsServiceCall)_gmailSettingsService.UpdateSignature, "Signatures");
            ProcessSettingItems<InternalImapSettings>(newImap, userStatistics, alias, (EmailSettingsServiceCall)_gmailSettingsService.UpdateImap, "POP3");
            ProcessSettingItems<InternalPopSettings>(newPop, userStatistics, alias, (EmailSettingsServiceCall)_gmailSettingsService.UpdatePop, "Forwarding-POP");
            ProcessSettingItems<InternalForwardingSettings>(newForwarding, userStatistics, alias, (EmailSettingsServiceCall)_gmailSettingsService.UpdateForwarding, "Forwarding");
            // Delegates use an inline lambda instead of a factory method; it builds the item with
            // the same shared configuration.
            ProcessSettingItems<Core.InternalDelegateUser>(() => new Core.InternalDelegateUser(_configuration), userStatistics, alias, (EmailSettingsServiceCall)_gmailSettingsService.AddDelegate, "Delegates");
            ProcessSettingItems<InternalNickname>(newNickname, userStatistics, alias, (EmailSettingsServiceCall)_gmailService.CreateNickname, "Nicknames");
            // Out-of-office has its own method because its service call takes the whole loaded
            // item rather than the ExtraInfo and Value strings.
            ProcessOutOfOffice(userStatistics, alias, "OutOfOffice");
        }

        private void ProcessOutOfOffice(UserStatistics userStatistics, string alias, string logName)
        {
            _log.Debug("ProcessSettingItems: " + logName);

            try
            {
                // Same query shape as ProcessSettingItems, fixed to the out-of-office item type.
                var items = DbAccessFactory.Create(_configuration, typeof(InternalOutOfOffice), _userId, true, false).GetEntries(EntryFilter.SelectByUser, _userId);
                _log.Debug(() => $"Found {items.Length} Out-of-Office");

                foreach (var item in items)
                {
                    var loader = new InternalOutOfOffice(_configuration)
                    {
                        UserId = _userId
                    };
                    // Entries that fail to load are passed over silently, with no result or
                    // history record.
                    if (loader.Load(item.Id))
                    {
                        _log.Debug(() => "Process " + item.Id + " for GMail-Nickname");

                        try
                        {
                            _gmailSettingsService.UpdateOutOfOffice(alias, loader);
                            _log.Debug("Done");

                            // The summary is the log name plus the reply language, truncated to 64
                            // characters with "..." appended. For example, 100 characters become
                            // the first 64 plus "...". The history entry uses type Other, size 0
                            // and status 200.
                            ItemResult.SaveOtherImportResult(_configuration, userStatistics, item.Id, _userId, $"{logName}: {(loader.InternalReplyLanguage.Length > 64 ? loader.InternalReplyLanguage.Substring(0, 64) + "..." : loader.InternalReplyLanguage)}", null, 200);
                            MigrationHistoryManager.SaveHistoryResult(_configuration, _userId, item.Id, string.Empty, MessageType.Other, 0L, 200);
                        }
                        catch (Exception ex)
                        {
                            var errorMessage = ex.Message;
                            // An inner exception's message is appended after " --> " so the
                            // recorded error keeps the underlying cause.
                            if (ex.InnerException != null) errorMessage += " --> " + ex.InnerException.Message;

                            _log.Warn(ex, "calling gmail service gave error: " + errorMessage);
                            // The failure is recorded with status 500, and no history entry is
                            // written for it.
                            ItemResult.SaveOtherImportResult(_configuration, userStatistics, item.Id, _userId, $"{logName}: {(loader.InternalReplyLanguage.Length > 64 ? loader.InternalReplyLanguage.Substring(0, 64) + "..." : loader.InternalReplyLanguage)}", new Exception(errorMessage), 500);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the query itself throws; out-of-office processing for this user
                // ends and the error is only logged.
                _log.Warn(ex, "Exception @ProcessSettingItems: " + logName + " | " + ex.Message);
            }
        }

        /// <summary>
        /// The creator supplies a fresh item per entry. The service delegate receives the alias,
        /// the item's ExtraInfo and its Value, so each category only needs a matching factory and
        /// service method.
        /// </summary>
        protected void ProcessSettingItems<T>(Func<T> newItemCreator, UserStatistics userStatistics, string alias, EmailSettingsServiceCall serviceMethod, string logName)
            where T: IBasicInternalItem
        {
            _log.Debug("ProcessSettingItems: " + logName);
                       
            try
            {
                var items = DbAccessFactory.Create(_configuration, typeof(T), _userId, true, false).GetEntries(EntryFilter.SelectByUser, _userId);
                _log.Debug(() => $"Found {items.Length} {typeof(T)}");

                foreach (var item in items)
                {
                    // A new item per entry keeps loaded state from one entry out of the next.
                    var loader = newItemCreator();
                    loader.UserId = _userId;
                    if (loader.Load(item.Id))
                    {
                        // Delegates whose inbox folder permission level is none are skipped, so no
                        // result or history entry is written for them; any other level is imported.
                        if(loader is Core.InternalDelegateUser internalDelegateUser && internalDelegateUser.InboxFolderPermissionLevel == Core.InternalDelegateUser.DelegateFolderPermissionLevel.none)
                        {
                            _log.Debug($"Skipping delegate {internalDelegateUser.Value} because folder permission level {internalDelegateUser.InboxFolderPermissionLevel} is set not to skip");
                            continue;
                        }


                        _log.Debug(() => "Process " + item.Id + " for GMail-Nickname: service." + serviceMethod.Method.Name);
                        try
                        {
                            // Any exception here is confined to this item; the loop moves on to
                            // the next entry.
                            serviceMethod(alias, loader.ExtraInfo, loader.Value);
                            _log.Debug("Done");

                            ItemResult.SaveOtherImportResult(_configuration, userStatistics, item.Id, _userId, $"{logName}: {(loader.Value.Length > 64 ? loader.Value.Substring(0, 64) + "..." : loader.Value)}", null, 200);
                            MigrationHistoryManager.SaveHistoryResult(_configuration, _userId, item.Id, string.Empty, MessageType.Other, 0L, 200);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = string.Empty;

                            // This is an exact type comparison, so subclasses of AppsException
                            // take the else branch and lose the ErrorCode and Reason detail.
                            if (ex.GetType() == typeof(global::Google.GData.Apps.AppsException))
                            {
                                errorMessage = "AppsException-ErrorCode: " + ((AppsException) ex).ErrorCode + "-Reason: " + ((AppsException) ex).Reason + " --> " + ex.Message;
                            }
                            else
                            {
                                errorMessage = ex.Message;
                                if (ex.InnerException != null) errorMessage += " --> " + ex.InnerException.Message;
                            }

                            // Delegate failures get an extra note that old delegates must be
                            // removed by hand, since each import creates a new delegate.
                            if (typeof(T) == typeof(Core.InternalDelegateUser))
                            {
                                errorMessage += "\n(You need to manually remove any *old* delegate users - they are not updated anymore - but instead a new delegate is created.)";
                            }

                            _log.Warn(ex, "calling gmail service gave error: " + errorMessage);
                            // The null-conditional length check makes a null Value compare false,
                            // so it goes untruncated into the summary and interpolates as empty.
                            ItemResult.SaveOtherImportResult(_configuration, userStatistics, item.Id, _userId, $"{logName}: {(loader.Value?.Length > 64 ? loader.Value.Substring(0, 64) + "..." : loader.Value)}", new GoogleImporterException(errorMessage), 500);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the entry query throws; the remaining items of this category are
                // abandoned while later categories still run.
                _log.Warn(ex, "Exception @ProcessSettingItems: " + logName + " | " + ex.Message);
            }
        }

        /// <summary>
        /// The factory methods each construct their item type with the shared configuration and are
        /// passed as Func&lt;T&gt; method groups.
        /// </summary>
        private InternalFilter newFilter()
        {
            return new InternalFilter(_configuration);
        }
        private InternalSignature newSignature()
        {
            return new InternalSignature(_configuration);
        }
        private InternalImapSettings newImap()
        {
            return new InternalImapSettings(_configuration);
        }
        private InternalPopSettings newPop()
        {
            return new InternalPopSettings(_configuration);
        }
        private InternalForwardingSettings newForwarding()
        {
            return new InternalForwardingSettings(_configuration);
        }
        private InternalNickname newNickname()
        {
            return new InternalNickname(_configuration);
        }
    }
}
