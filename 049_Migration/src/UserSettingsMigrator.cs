/*
 * Migrates one user's stored Gmail settings to Google. Each setting kind's rows are read from the
 * store for the user, each row is loaded into an internal item, and the item is sent through a
 * matching call on the Gmail settings service or the admin service. The outcome of each row is
 * then recorded through ItemResult, and each success is also written to migration history. Domain
 * holds the user id and keys every lookup and record. Each row's failure is caught and recorded,
 * so later rows and later setting kinds still run.
 */
using System;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google.GData.Apps;
using NLog;

/// <summary>
/// Settings service for GMail settings of a user
/// </summary>
internal sealed class UserSettingsMigrator : GMailRequestBase
{
    /// <summary>
    /// Handles filters, signature, IMAP, POP, forwarding, delegates and out-of-office replies;
    /// nicknames go to the admin service instead.
    /// </summary>
    private readonly GMailSettingsService GMailsettings;
    private readonly GoogleAdminService adminService;
    /// <summary>
    /// One static logger shared by all instances; entries are tagged with the class name.
    /// </summary>
    private static readonly Logger logger = LogManager.GetLogger(nameof(UserSettingsMigrator));

    /// <summary>
    /// Domain is set to userId, not to a mail domain, so every store query, item UserId and result
    /// record below is keyed by the user.
    /// </summary>
    public UserSettingsMigrator(Configuration configuration, string userId,
        GMailSettingsService gmailSettings, GoogleAdminService adminService) : base(configuration)
    {
        Domain = userId;
        this.GMailsettings = gmailSettings;
        this.adminService = adminService;
    }

    /// <summary>
    /// Runs the setting kinds in a fixed order: filters, signature, IMAP, POP, forwarding,
    /// delegates, nicknames, then out-of-office. Each step catches its own errors, so a failing
    /// kind does not stop the ones after it; stats and action are passed unchanged to every step.
    /// </summary>
    public void MigrateUserSettings(IUserStatistics stats, UserConfiguration user, string action)
    {
        // create filter

        MigrateSettingItems<InternalFilter>(() => new InternalFilter(AppConfig), stats, action,
            GMailsettings.AddFilter, nameof(InternalFilter));
        MigrateSettingItems<InternalSignature>(() =>
            new InternalSignature(AppConfig), stats, action,
            GMailsettings.UpdateSignature, nameof(InternalSignature));
        MigrateSettingItems<InternalImapSettings>(() =>
            new InternalImapSettings(AppConfig), stats, action,
            GMailsettings.UpdateImap, nameof(InternalImapSettings));
        MigrateSettingItems<InternalPopSettings>(() =>
            new InternalPopSettings(AppConfig), stats, action,
            GMailsettings.UpdatePop, nameof(InternalPopSettings));
        MigrateSettingItems<InternalForwardingSettings>(() =>
                        new InternalForwardingSettings(AppConfig), stats, action,
                        GMailsettings.UpdateForwarding, nameof(InternalForwardingSettings));
        MigrateSettingItems<InternalDelegateUser>(() =>
                        new InternalDelegateUser(AppConfig), stats, action,
                        GMailsettings.AddDelegate, nameof(InternalDelegateUser));
        MigrateSettingItems<InternalNickname>(() =>
            new InternalNickname(AppConfig), stats, action,
            adminService.CreateNickname, nameof(InternalNickname));

        AddOutOfOffice(stats, action, nameof(InternalOutOfOffice));
    }

    /// <summary>
    /// Works like MigrateSettingItems, but is kept separate because UpdateOutOfOffice takes the
    /// whole loaded object rather than action, ExtraInfo and Value strings.
    /// </summary>
    private void AddOutOfOffice(IUserStatistics stats, string action, string settingsType)
    {
        logger.Debug(Strings.DebugProcessSetting, settingsType);

        try
        {
            InternalOutOfOffice outOfOfficeConfiguration;
            string errorString;

            // Fetches every stored out-of-office row for this user from the default table; an
            // empty array simply means no calls and no results.
            var entries = DbAccessFactory.Create(AppConfig, typeof(InternalOutOfOffice), Domain, true).GetEntries(
                    mireza.Common.TableEntry.DEFAULT_TABLE_NAME, Domain);

            logger.Debug(Strings.DebugAddOutOfOffice, entries.Length);
            foreach (var entry in entries)
            {
                // A fresh item per row keeps values from one row out of the next.
                outOfOfficeConfiguration = new InternalOutOfOffice(AppConfig) { UserId = Domain };
                // Rows that fail to load are skipped silently, with no result recorded for them.
                if (!outOfOfficeConfiguration.Load(entry.Id)) continue;

                logger.Debug(Strings.DebugProcessEntry, entry.Id);
                try
                {
                    GMailsettings.UpdateOutOfOffice(action, outOfOfficeConfiguration);
                    logger.Debug(Strings.DebugProcessSuccess);

                    // The reply language is shortened for the report: a 70-character value becomes
                    // its first 64 characters plus "...", 67 in all; null or empty gives an empty
                    // string.
                    var replyLang = string.Empty;
                    if (!string.IsNullOrEmpty(outOfOfficeConfiguration.InternalReplyLanguage))
                    {
                        replyLang = outOfOfficeConfiguration.InternalReplyLanguage.Length > 64 ?
                            outOfOfficeConfiguration.InternalReplyLanguage.Substring(0, 64) + "..." :
                            outOfOfficeConfiguration.InternalReplyLanguage;
                    }

                    // Status 200 with a null error string makes SaveImportResult pass no
                    // exception.
                    SaveImportResult(stats, entry, settingsType, replyLang, null, 200);

                    // also save successful migration
                    mireza.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().SaveHistoryResult(
                        AppConfig, Domain, entry.Id, string.Empty,
                            MessageType.None, 0L, 200);
                }
                catch (Exception ex)
                {
                    // The inner message is appended when there is one, e.g. "Bad request internal:
                    // timeout".
                    errorString = ex.Message;
                    if (ex.InnerException != null)
                    {
                        errorString = errorString + " internal: " + ex.InnerException.Message;
                    }
                    logger.Warn(ex, Strings.ErrorProcessEntry, errorString);

                    var replyLang = string.Empty;
                    if (!string.IsNullOrEmpty(outOfOfficeConfiguration.InternalReplyLanguage))
                    {
                        replyLang = outOfOfficeConfiguration.InternalReplyLanguage.Length > 64 ?
                            outOfOfficeConfiguration.InternalReplyLanguage.Substring(0, 64) + "..." :
                            outOfOfficeConfiguration.InternalReplyLanguage;
                    }
                    // Every failed out-of-office row is reported as 500; no already-exists check
                    // applies here.
                    SaveImportResult(stats, entry, settingsType, replyLang, errorString, 500);
                }
            }
        }
        catch (Exception ex)
        {
            // Reached only if reading the rows itself fails; the whole kind is logged and skipped,
            // with no per-row results.
            logger.Warn(ex, Strings.ErrorProcessSetting, settingsType, ex.Message);
        }
    }

    /// <summary>
    /// Generic worker for every three-string setting kind: factoryMethod makes a blank item of type
    /// T, the row id fills it, and handler sends it as (action, ExtraInfo, Value).
    /// </summary>
    protected void MigrateSettingItems<T>(Func<T> factoryMethod, IUserStatistics stats,
        string action, ThreeStringAction handler, string settingsType)
        where T : IBasicInternalItem
    {
        logger.Debug(Strings.DebugProcessSetting, settingsType);

        try
        {
            IBasicInternalItem setting;
            string errorString;

            // Rows are looked up by item type and user, so each kind reads only its own entries.
            var entries = DbAccessFactory.Create(AppConfig, typeof(T), Domain, true).GetEntries(mireza.Common.TableEntry.DEFAULT_TABLE_NAME, Domain);
            logger.Debug(Strings.DebugProcessEntries, entries.Length, typeof(T));

            foreach (var entry in entries)
            {
                // A new item per row, so one row's loaded fields cannot carry over into the next.
                setting = factoryMethod();
                setting.UserId = Domain;
                // Rows that fail to load are skipped with no recorded result.
                if (!setting.Load(entry.Id)) continue;

                // Delegates whose inbox folder permission is None are skipped and never sent or
                // reported; delegates with any other permission are added.
                if ((setting as InternalDelegateUser) is { InboxFolderPermissionLevel: InternalDelegateUser.DelegateFolderPermissionLevel.None })
                {
                    logger.Debug(Strings.DebugDelegateReadFullAccessSkip,
                        (setting as InternalDelegateUser).Value,
                        (setting as InternalDelegateUser).InboxFolderPermissionLevel);
                    continue;
                }

                logger.Debug(Strings.DebugProcessSettingEntry, entry.Id, handler.Method.Name);

                try
                {
                    // The handler's own method name appears in the debug line above, which shows
                    // which service call ran for this row.
                    handler(action, setting.ExtraInfo, setting.Value);
                    logger.Debug(Strings.DebugProcessSuccess);

                    // The report shows at most 64 characters of the value plus "...", e.g. a
                    // 100-character signature is cut to 67 characters.
                    var settingValue = string.Empty;
                    if (!string.IsNullOrEmpty(setting.Value))
                    {
                        settingValue = setting.Value.Length > 64 ?
                            setting.Value.Substring(0, 64) + "..." :
                            setting.Value;
                    }
                    SaveImportResult(stats, entry, settingsType, settingValue, null, 200);

                    mireza.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().SaveHistoryResult(
                        AppConfig, Domain, entry.Id, string.Empty,
                        MessageType.None, 0L, 200);
                }
                catch (AppsException apEx)
                {
                    // AppsException is caught before the general handler, so its rows always get
                    // 500 and never go through the already-exists checks below.
                    var errorString2 = "ErrorCode: " + apEx.ErrorCode +
                        ", Reason: " + apEx.Reason + ", Message: " + apEx.Message;

                    var settingValue = string.Empty;
                    if (!string.IsNullOrEmpty(setting.Value))
                    {
                        settingValue = setting.Value.Length > 64 ?
                            setting.Value.Substring(0, 64) + "..." :
                            setting.Value;
                    }
                    SaveImportResult(stats, entry, settingsType, settingValue, errorString2, 500);
                }
                catch (Exception ex)
                {
                    errorString = ex.Message;
                    if (ex.InnerException != null)
                    {
                        errorString = errorString + " internal: " + ex.InnerException.Message;
                    }

                    // Only delegates and forwarding have a known harmless failure; for every other
                    // kind alreadyExists stays false and the row is reported as 500.
                    var alreadyExists = false;
                    if (typeof(T) == typeof(InternalDelegateUser))
                    {
                        alreadyExists = IsAlreadyExists(ex);
                        if (alreadyExists)
                        {
                            errorString = errorString + Strings.ImportSuccessAlreadyExists;
                        }
                        else
                        {
                            errorString = errorString + Strings.ErrorAddingMoreSpecificError;
                        }
                    }
                    else if (typeof(T) == typeof(InternalForwardingSettings))
                    {
                        // For forwarding, an "already verified" reply counts as already done;
                        // other failures get a more specific hint appended.
                        alreadyExists = IsAlreadyVerified(ex);
                        if (alreadyExists)
                        {
                            errorString = errorString + Strings.ImportSuccessAlreadyVerified;
                        }
                        else
                        {
                            errorString = errorString + Strings.ErrorAddingMoreSpecificErrorEmail;
                        }
                    }

                    logger.Warn(ex, Strings.ErrorProcessEntry, errorString);
                    // An existing delegate or an already verified forwarding address is reported
                    // as 201, not 500, and is still not written to migration history.
                    var status = (alreadyExists) ? 201 : 500;
                    var settingValue = string.Empty;
                    if (!string.IsNullOrEmpty(setting.Value))
                    {
                        settingValue = setting.Value.Length > 64 ?
                            setting.Value.Substring(0, 64) + "..." :
                            setting.Value;
                    }
                    SaveImportResult(stats, entry, settingsType, settingValue, errorString, status);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, Strings.ErrorProcessSetting, settingsType, ex.Message);
        }
    }

    /// <summary>
    /// Save Import Result Entry
    /// </summary>
    /// <param name="stats">Statistics</param>
    /// <param name="entry">row entry</param>
    /// <param name="settingsType">settings type</param>
    /// <param name="secondary">Secondary Information in Report</param>
    /// <param name="errorString">Error String (null on success)</param>
    /// <param name="status">Status</param>
    private void SaveImportResult(IUserStatistics stats, mireza.Common.TableEntry entry,
        string settingsType, string secondary, string errorString, int status)
    {
        // The report label is the kind and the shortened value joined by a space, e.g.
        // "InternalSignature Hello". An error string is wrapped in GoogleImporterException only
        // when present.
        ItemResult.SaveOtherImportResult(AppConfig, stats, entry.Id, Domain,
                settingsType + " " + secondary, errorString != null ? new GoogleImporterException(errorString) : null, status);
    }

    /// <summary>
    /// Check wether the user already exists
    /// </summary>
    /// <param name="ex">exception</param>
    /// <returns>true, if user already exists</returns>
    private static bool IsAlreadyExists(Exception ex)
    {
        // Case-insensitive substring test on the exception's own message only; an inner
        // exception's text is not examined, and a null or empty message gives false.
        return !string.IsNullOrEmpty(ex.Message) && ex.Message.IndexOf("Entity already exists", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Check wether the email address is already verified
    /// </summary>
    /// <param name="ex">exception</param>
    /// <returns>true, if already verified</returns>
    private static bool IsAlreadyVerified(Exception ex)
    {
        // Same rule as IsAlreadyExists, matching the already-verified reply for forwarding
        // addresses.
        return !string.IsNullOrEmpty(ex.Message) && ex.Message.IndexOf("Requested email is already verified", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
