/*
 * Applies a user's cached mail settings to the target account. ImportSettings runs
 * ImportInternalItems once for each setting type, passing a factory for the cached item and the
 * call that applies it. Out-of-office entries are handled separately afterwards. Each pass reads
 * the cached entries for ContextName, loads every item, applies it to the target address and
 * writes a success or failure result; successes are also saved to migration history. A failing
 * entry is logged and recorded without stopping the rest, and a failure to read the cache only
 * logs a warning.
 */
using Google.GData.Apps;
using NLog;
using System;
using System.Reflection;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Core = mireza.Migration.Core;

internal sealed class UserSettingsImporter : GMailServiceBase {
    private static Logger _log = LogManager.GetLogger(typeof(UserSettingsImporter).Name);
    private readonly SettingsImporter db;
    private readonly GoogleAdminService _googleAdminService;

    public UserSettingsImporter(Configuration configuration, string serviceAccountOverrideForImpersonation, SettingsImporter dbAccess, GoogleAdminService googleAdminService) : base(configuration) {
        // ContextName is both the cache owner used to read entries and the user id written on
        // results and history.
        this.ContextName = serviceAccountOverrideForImpersonation;
        this.db = dbAccess;
        this._googleAdminService = googleAdminService;
    }

    /// <summary>
    /// Despite its name, alias carries the statistics; address is the account the settings are
    /// applied to. The passes run in a fixed order, and a failure in one does not stop the next.
    /// </summary>
    public void ImportSettings(UserStatistics alias, UserConfiguration configuration, string address) {
        ImportInternalItems<InternalFilter>(() => new InternalFilter(Config), alias,
            address, db.CreateFilter, "mail filter");
        ImportInternalItems<InternalSignature>(() => new InternalSignature(Config), alias,
            address, db.UpdateSignature, "signature");
        ImportInternalItems<InternalImapSettings>(() => new InternalImapSettings(Config), alias,
            address, db.UpdateImapSettings, "imap setting");
        ImportInternalItems<InternalPopSettings>(() => new InternalPopSettings(Config), alias,
            address, db.UpdatePopSettings, "pop setting");
        ImportInternalItems<InternalForwardingSettings>(() => new InternalForwardingSettings(Config), alias,
            address, db.UpdateForwarding, "forwarding setting");
        ImportInternalItems<InternalDelegateUser>(() => new InternalDelegateUser(Config),
            alias,
            address, db.AddDelegate, "delegates");
        // Nicknames go through the admin service rather than the settings importer; every other
        // type uses db.
        ImportInternalItems<InternalNickname>(() => new InternalNickname(Config), alias,
            address, _googleAdminService.CreateNickname, "nickname");
        ExportOutOfOfficeCache(alias, address, "out of office");
    }

    /// <summary>
    /// Out-of-office entries use their own loop because UpdateVacationSettings takes the whole
    /// loaded item rather than the three strings that StringTripleAction passes.
    /// </summary>
    private void ExportOutOfOfficeCache(UserStatistics aliasStatistics, string alias, string pretty) {
        _log.Debug("" + MethodBase.GetCurrentMethod().Name + " " + pretty);
        try {
            TableEntry[] entries = DbAccessFactory.Create(Config, typeof(InternalOutOfOffice), ContextName).GetEntries(typeof(InternalOutOfOffice).Name, ContextName);
            _log.Debug($"ExportOutOfOfficeCache Entries:{entries.Length}");
            foreach (TableEntry tableEntry in entries) {
                InternalOutOfOffice internalOutOfOffice = new InternalOutOfOffice(Config) { UserId = ContextName };
                // Entries that fail to load are skipped without any result being written.
                if (internalOutOfOffice.Load(tableEntry.Id)) {
                    _log.Debug("" + MethodBase.GetCurrentMethod().Name + " " + tableEntry.Id + " calling");

                    try {
                        db.UpdateVacationSettings(alias, internalOutOfOffice);
                        _log.Debug("" + MethodBase.GetCurrentMethod().Name + " calling OK");
                        // The summary keeps at most 64 characters of the reply text. A
                        // 100-character reply becomes its first 64 characters plus "...", while 64
                        // or fewer are kept whole.
                        ItemResult.SaveOtherImportResult(Config, aliasStatistics, tableEntry.Id, ContextName, string.Format("Migrated {0}: {1}", pretty,
                            ((internalOutOfOffice.InternalReplyLanguage.Length > 64) ? internalOutOfOffice.InternalReplyLanguage.Substring(0, 64) + "..." : internalOutOfOffice.InternalReplyLanguage)), null, ItemResult.RESULT_SUCCESS);
                        MigrationHistoryManager.SaveHistoryResult(Config, ContextName, tableEntry.Id);
                    } catch (Exception ex) {
                        // The reason joins the exception message with the inner exception's
                        // message, when there is one, for the failure result saved with status
                        // 500.
                        string reason = ex.Message;
                        if (ex.InnerException != null) {
                            reason += " " + ex.InnerException.Message;
                        }

                        _log.Warn(ex, "" + MethodBase.GetCurrentMethod().Name + " calling Error: " + reason);
                        ItemResult.SaveOtherImportResult(Config, aliasStatistics, tableEntry.Id, ContextName, string.Format("Migrated {0}: {1}", pretty,
                            ((internalOutOfOffice.InternalReplyLanguage.Length > 64) ? internalOutOfOffice.InternalReplyLanguage.Substring(0, 64) + "..." : internalOutOfOffice.InternalReplyLanguage)),
                            new Exception(reason), 500);
                    }
                }
            }
        } catch (Exception ex2) {
            _log.Warn(ex2, "" + MethodBase.GetCurrentMethod().Name + " " + pretty + " GetDataSet " + ex2.Message);
        }
    }

    protected void ImportInternalItems<T>(Func<T> factory, UserStatistics aliasStatistics,
                                  String userAlias, StringTripleAction workerDelegate, String pretty)
                                  where T : IBasicInternalItem {
        _log.Debug("" + MethodBase.GetCurrentMethod().Name + " " + pretty);
        try {
            // Entries are looked up by the item type's name and ContextName, so each generic pass
            // reads only its own setting type.
            TableEntry[] entries = DbAccessFactory.Create(Config, typeof(T), ContextName).GetEntries(typeof(T).Name, ContextName);
            _log.Debug("" + MethodBase.GetCurrentMethod().Name + " " + entries.Length + " Items found in Cache for:" + typeof(T) + " ");
            foreach (TableEntry tableEntry in entries) {
                IBasicInternalItem iItem = factory();
                iItem.UserId = ContextName;
                // As in the out-of-office loop, entries that fail to load produce no result at
                // all.
                if (!iItem.Load(tableEntry.Id)) continue;

                if (iItem is InternalDelegateUser) {
                    InternalDelegateUser user = (iItem as InternalDelegateUser);
                    // Delegates whose inbox permission level is None are skipped;
                    // every other level reaches workerDelegate.
                    if (user.InboxFolderPermissionLevel == InternalDelegateUser.DelegateFolderPermissionLevel.None) {
                        _log.Debug($"{MethodBase.GetCurrentMethod().Name} skipping delegate since no permission set: {user.Value} level:{user.InboxFolderPermissionLevel}");
                        continue;
                    }
                }

                _log.Debug("" + MethodBase.GetCurrentMethod().Name + " " + tableEntry.Id + " calling " + workerDelegate.Method.Name);
                try {
                    // Every setting type is applied through the same three arguments: the target
                    // address, the item's ExtraInfo and its Value.
                    workerDelegate(userAlias, iItem.ExtraInfo, iItem.Value);
                    _log.Debug("" + MethodBase.GetCurrentMethod().Name + " calling OK");
                    ItemResult.SaveOtherImportResult(Config, aliasStatistics, tableEntry.Id, ContextName, string.Format("Migrated {0}: {1}", pretty,
                        ((iItem.Value.Length > 64) ? iItem.Value.Substring(0, 64) + "..." : iItem.Value)), null, ItemResult.RESULT_SUCCESS);
                    MigrationHistoryManager.SaveHistoryResult(Config, ContextName, tableEntry.Id);
                } catch (Exception ex) {
                    string reason = string.Empty;
                    // The check is on the exact type, so a subclass of AppsException takes the
                    // generic branch with message and inner message.
                    if (ex.GetType() == typeof(AppsException)) {
                        reason = "Error:" + (ex as AppsException).ErrorCode + " " + (ex as AppsException).Reason + " " + ex.Message;
                    } else {
                        reason = ex.Message;
                        if (ex.InnerException != null) {
                            reason += " " + ex.InnerException.Message;
                        }
                    }
                    // Delegate failures get an extra hint appended to the reason.
                    if (typeof(T) == typeof(InternalDelegateUser))
                        reason += " MAKE SURE DELEGATE IS IN SAME OU AS OWNER!!!";

                    _log.Warn(ex, "" + MethodBase.GetCurrentMethod().Name + " calling Error: " + reason);
                    // Value?.Length makes a null Value fail the length test, so the summary then
                    // holds a null value instead of throwing inside the catch block.
                    ItemResult.SaveOtherImportResult(Config, aliasStatistics, tableEntry.Id, ContextName, string.Format("Migrated {0}: {1}", pretty,
                        ((iItem.Value?.Length > 64) ? iItem.Value.Substring(0, 64) + "..." : iItem.Value)), new BatchException(reason), 500);
                }
            }
        } catch (Exception ex2) {
            // A failure creating the data access or reading entries ends this pass only;
            // ImportSettings goes on with the next type.
            _log.Warn(ex2, "" + MethodBase.GetCurrentMethod().Name + " " + pretty + " GetDataSet " + ex2.Message);
        }
    }
}
