/*
 * Exports one user's Gmail settings (signature, out-of-office, IMAP, POP, forwarding and
 * delegates) and admin nicknames into internal value objects, and records a per-item result for
 * each. ExportSettings checks configuration flags and, for some settings, the import platform. It
 * then hands each setting to ExportSingle, ExportMultiple or HandleOutOfOffice, together with a
 * factory for the internal object and a service call that fetches the value for the export email
 * address. Each of these helpers first asks the migration history manager whether the item id was
 * already migrated; if it was, it records an already-migrated result instead of exporting again.
 * Pair2 is a small immutable pair with value equality.
 */
using Google.GData.Client;
using Google.GData.Contacts;
using NLog;
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.DI;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Resources = mireza.Migration.Google.Resources;

/// <summary>
/// Handle GMail Settings Service.
/// </summary>
internal sealed class GoogleUserSettingsExporter : GMailRequestBase
{
    /// <summary>
    /// The configuration data for this user.
    /// </summary>
    private readonly UserConfiguration _userConfiguration;

    /// <summary>
    /// Google Gmail Service.
    /// </summary>
    private readonly GMailSettingsService _gmailSettingsService;

    /// <summary>
    /// Google Nicknames Service.
    /// </summary>
    private readonly GoogleAdminService _googleAdminService;

    /// <summary>
    /// The formatted user name for logging.
    /// </summary>
    private readonly string _formatedUser;

    /// <summary>
    /// Initializes a new instance of the <see cref="GoogleUserSettingsExporter"/> class.
    /// </summary>
    /// <param name="configuration">The configuration data for this migration.</param>
    /// <param name="userConfiguration">The configuration data for this user.</param>
    /// <param name="gmailSettingsService">The GMail Settings Service.</param>
    /// <param name="googleAdminService">The Google Admin Service for importing Nicknames.</param>
    public GoogleUserSettingsExporter(
        Configuration configuration, UserConfiguration userConfiguration,
        GMailSettingsService gmailSettingsService, GoogleAdminService googleAdminService)
        : base(configuration)
    {
        // The export-direction email address resolved here is what every settings and nickname
        // service call receives, while Domain, taken from the import name, serves as the owner id
        // and fills the item id formats.
        _formatedUser = GoogleAddressUtil.GetEmail(userConfiguration, configuration, Direction.Export);
        Domain = userConfiguration.ImportName;
        _userConfiguration = userConfiguration;
        _gmailSettingsService = gmailSettingsService;
        _googleAdminService = googleAdminService;
    }

    /// <summary>
    /// The logger.
    /// </summary>
    private static Logger _log = LogManager.GetLogger(Resources.CalendarSettingsHandle);

    /// <summary>
    /// Migrates the auxiliary.
    /// </summary>
    /// <param name="userStatistic">The user stat overall.</param>
    public void ExportSettings(UserStatistics userStatistic)
    {
        // The blocks below are independent: the export helpers catch their own fetch and save
        // failures and record them as results, so one failing setting does not stop the later ones
        // from being attempted.
        if (AppConfig.GoogleSignatures)
        {
            ExportSingle<InternalSignature>(
                GetSignature,
                userStatistic,
                Resources.EmailHandleSignature,
                _gmailSettingsService.GetSignature,
                Resources.MigrationUserSignature);
        }

        if (AppConfig.GoogleOutOfOffice)
        {
            HandleOutOfOffice(userStatistic, Resources.EmailHandleVacation, Resources.MigrationUserVacation);
        }

        // IMAP, POP, forwarding and nicknames are also skipped when CanGetImap rejects the import
        // platform; signatures, out-of-office and delegates depend only on their own flags.
        if (AppConfig.GoogleImapSettings && CanGetImap())
        {
            ExportSingle<InternalImapSettings>(
                GetImap,
                userStatistic,
                Resources.EmailHandleImap,
                _gmailSettingsService.GetImap,
                Resources.MigrationUserImap);
        }

        if (AppConfig.GooglePopSettings && CanGetImap())
        {
            // POP and forwarding pass inline lambdas as factories where the other settings pass
            // the private Get methods; either way a fresh object is created for the export.
            ExportSingle<InternalPopSettings>(
                () => new InternalPopSettings(AppConfig),
                userStatistic,
                Resources.EmailHandlePop,
                _gmailSettingsService.GetPop,
                Resources.MigrationUserPop);
        }

        if (AppConfig.GoogleForwarding && CanGetImap())
        {
            ExportSingle<InternalForwardingSettings>(
                () => new InternalForwardingSettings(AppConfig),
                userStatistic,
                Resources.EmailHandleForwarding,
                _gmailSettingsService.GetForwarding,
                Resources.MigrationUserForwarding);
        }

        if (AppConfig.GoogleDelegates)
        {
            // Delegates and nicknames come back as a list of addresses, so ExportMultiple stores
            // one item per address rather than one item per user.
            ExportMultiple<InternalDelegateUser>(
                GetDelegate,
                userStatistic,
                Resources.EmailHandleDelegate,
                _gmailSettingsService.GetDelegates,
                Resources.MigrationUserDelegate);
        }

        if (AppConfig.GoogleNicknames && CanGetImap())
        {
            ExportMultiple<InternalNickname>(
                GetNickname,
                userStatistic,
                Resources.EmailHandleNicknames,
                _googleAdminService.GetNicknames,
                Resources.MigrationUserNicknames);
        }
    }

    private void HandleOutOfOffice(UserStatistics userStatistic, string outofOfficeId, string outOfOfficeOtherType)
    {
        // The resource string is a format whose placeholder is filled with Domain, giving a stable
        // id so that a rerun can find this item in the migration history.
        var id = string.Format(outofOfficeId, Domain);
        _log.Debug(Resources.MigrationDebugCheckExist, id);
        // When the history already holds this id, an already-migrated result is recorded and the
        // out-of-office service is not queried again.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(AppConfig, Domain, id))
        {
            _log.Debug(Resources.MigrationHistoryFound, id);
            ItemResult.SaveAlreadyMigratedResult(
                AppConfig, userStatistic, id, Domain,
                MessageType.Other, true, true, Resources.NoteAlreadyMigrated);
            return;
        }

        try
        {
            var internalOutOfOffice = _gmailSettingsService.GetOutOfOffice(_formatedUser, _userConfiguration);
            internalOutOfOffice.UserId = Domain;
            internalOutOfOffice.Id = id;

            // If Valid rejects the time range, the out-of-office is neither saved nor recorded, so
            // no success or failure result is written for it.
            if (Valid(internalOutOfOffice))
            {
                // When both times are present and the state is anything but Disabled, the state is
                // forced to Scheduled. For example, Enabled with a start and an end becomes
                // Scheduled, while Disabled with the same times stays Disabled.
                if (!string.IsNullOrEmpty(internalOutOfOffice.StartTime) &&
                    !string.IsNullOrEmpty(internalOutOfOffice.EndTime) &&
                    (internalOutOfOffice.State != InternalOutOfOffice.OutOfOfficeState.Disabled))
                {
                    internalOutOfOffice.State = InternalOutOfOffice.OutOfOfficeState.Scheduled;
                }

                internalOutOfOffice.Save();

                _log.Debug(Resources.ItemMigrated, outOfOfficeOtherType);
                ItemResult.SaveOtherExportResult(
                    AppConfig, userStatistic, id, Domain, outOfOfficeOtherType, null, ItemResult.RESULT_SUCCESS);
            }
        }
        catch (Exception exception)
        {
            // Any failure while fetching, validating or saving is recorded with status 500 under
            // the same id instead of propagating, so the run continues.
            _log.Warn(exception, Resources.MigrationItemFailed, outOfOfficeOtherType, exception.Message);

            ItemResult.SaveOtherExportResult(
                AppConfig,
                userStatistic,
                id,
                Domain,
                outOfOfficeOtherType,
                exception,
                500);
        }
    }

    /// <summary>
    /// Rejects a range only when both strings parse and the start is at or after the end, for
    /// example equal start and end times. If either string is empty or unparsable, TryParse fails
    /// and the setting counts as valid.
    /// </summary>
    private bool Valid(InternalOutOfOffice outOfOffice)
    {
        if (DateTime.TryParse(outOfOffice.StartTime, out var startTime)
            && DateTime.TryParse(outOfOffice.EndTime, out var endTime)
            && startTime >= endTime)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Handle Setting.
    /// </summary>
    /// <typeparam name="T">The InternalValueBase.</typeparam>
    /// <param name="getValue">The funk to get the value.</param>
    /// <param name="userStatistic">The user stat.</param>
    /// <param name="name">The name.</param>
    /// <param name="getInternalValue">The funk to get the internal value.</param>
    /// <param name="migrationUserSettings">The item type for logging.</param>
    public void ExportSingle<T>(
        Func<T> getValue,
        UserStatistics userStatistic,
        string name,
        StringTransform getInternalValue,
        string migrationUserSettings)
        where T : InternalValueBase
    {
        // The id is built from the name format and Domain and checked against the migration
        // history before the service is called; a hit records an already-migrated result and
        // returns early.
        var id = string.Format(name, Domain);
        _log.Debug(Resources.MigrationDebugCheckExist, id);
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(AppConfig, Domain, id))
        {
            _log.Debug(Resources.MigrationHistoryFound, id);
            ItemResult.SaveAlreadyMigratedResult(
                AppConfig, userStatistic, id, Domain,
                MessageType.Other, true, true, Resources.NoteAlreadyMigrated);
            return;
        }

        try
        {
            // The factory supplies a fresh object, which receives the id, the owner and the value
            // fetched for the export address before Save; a failure at any of these steps goes to
            // the catch below, before any success result is written.
            var internalObject = getValue();
            internalObject.Id = id;
            internalObject.UserId = Domain;
            internalObject.Value = getInternalValue(_formatedUser);
            internalObject.Save();

            _log.Debug(Resources.ItemMigrated, migrationUserSettings);
            ItemResult.SaveOtherExportResult(
                AppConfig, userStatistic, id, Domain, migrationUserSettings, null, ItemResult.RESULT_SUCCESS);
        }
        catch (Exception exception)
        {
            // Failures become a result with status 500 under the same id instead of propagating to
            // ExportSettings.
            _log.Warn(exception, Resources.MigrationItemFailed, migrationUserSettings, exception.Message);

            ItemResult.SaveOtherExportResult(
                AppConfig,
                userStatistic,
                id,
                Domain,
                migrationUserSettings,
                exception,
                500);
        }
    }

    /// <summary>
    /// Handle Setting.
    /// </summary>
    /// <typeparam name="T">The InternalValueBase.</typeparam>
    /// <param name="getValue">The funk to get the value.</param>
    /// <param name="userStatistic">The user stat.</param>
    /// <param name="name">The name.</param>
    /// <param name="getInternalValue">The funk to get the internal value.</param>
    /// <param name="migrationUserSettings">The item type for logging.</param>
    public void ExportMultiple<T>(
        Func<T> getValue,
        UserStatistics userStatistic,
        string name,
        StringListSelector getInternalValue,
        string migrationUserSettings)
        where T : InternalValueBase
    {
        // There are two levels of error handling here. The outer catches cover the list fetch and
        // record one failure for the whole setting, while the inner catch covers a single address,
        // so the remaining addresses are still exported.
        _log.Debug(Resources.EmailAuxilliaryHandleInfo, migrationUserSettings);
        try
        {
            var nicknameAddresses = getInternalValue(_formatedUser);

            // An empty list means the user has no such setting, and nothing is recorded for it.
            if (nicknameAddresses.Count == 0)
            {
                _log.Debug(Resources.EmailNoSetting, migrationUserSettings);
                return;
            }

            var idx = 0;
            foreach (var address in nicknameAddresses)
            {
                // Ids take the position as the first placeholder and Domain as the second, so the
                // first address gets index 0, the second gets 1 and so on; ids therefore depend on
                // the order in which the service returns the addresses.
                var id = string.Format(name, idx++, Domain);
                _log.Debug(Resources.MigrationDebugCheckExist, id);
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(AppConfig, Domain, id))
                {
                    _log.Debug(Resources.MigrationHistoryFound, id);
                    ItemResult.SaveAlreadyMigratedResult(
                        AppConfig, userStatistic, id, Domain,
                        MessageType.Other, true, true, Resources.NoteAlreadyMigrated);
                    // A previously migrated address is skipped, but the index was already
                    // advanced, so the ids of later addresses stay the same as on earlier runs.
                    continue;
                }

                try
                {
                    var itemObject = getValue();
                    itemObject.UserId = Domain;
                    itemObject.Id = id;
                    itemObject.Value = address;
                    itemObject.Save();

                    _log.Debug(Resources.ItemMigrated, migrationUserSettings);
                    ItemResult.SaveOtherExportResult(
                        AppConfig, userStatistic, id, Domain, migrationUserSettings, null, ItemResult.RESULT_SUCCESS);
                }
                catch (Exception exception)
                {
                    _log.Warn(exception, Resources.MigrationItemFailed, migrationUserSettings, exception.Message);

                    // A per-address failure is recorded with a message that names both the setting
                    // and the failing address.
                    ItemResult.SaveOtherExportResult(
                        AppConfig,
                        userStatistic,
                        id,
                        Domain,
                        string.Format(Resources.AuxMigrationFailed, migrationUserSettings, address),
                        exception,
                        500);
                }
            }
        }
        catch (GDataRequestException exception)
        {
            // GData request failures also log the response text from the service. The result id
            // uses the unknown-item text in place of the index, because the failure is not tied to
            // a single address.
            _log.Warn(exception, Resources.MigrationAuxFailed + migrationUserSettings + Text.ErrorSeparator + exception.Message + Text.ResponseString + exception.ResponseString);
            ItemResult.SaveOtherExportResult(
                AppConfig,
                userStatistic,
                string.Format(name, Resources.EmailAuxilliaryUnknown, Domain),
                Domain,
                migrationUserSettings,
                exception,
                500);
        }
        catch (Exception exception)
        {
            _log.Warn(exception, Resources.MigrationAuxFailed + migrationUserSettings + Text.ErrorSeparator + exception.Message);

            ItemResult.SaveOtherExportResult(
                AppConfig,
                userStatistic,
                string.Format(name, Resources.EmailAuxilliaryUnknown, Domain),
                Domain,
                migrationUserSettings,
                exception,
                500);
        }
    }

    /// <summary>
    /// Checks if the platform supports GMail IMAP support.
    /// </summary>
    /// <returns>Is it available.</returns>
    private bool CanGetImap()
    {
        // Returns false for the six listed import platforms and true for any other; this gates
        // IMAP, POP, forwarding and nickname export.
        return !(
               AppConfig.MigrationPlatformImport == MigrationPlatformImport.OneOffice ||
               AppConfig.MigrationPlatformImport == MigrationPlatformImport.IceWarp ||
               AppConfig.MigrationPlatformImport == MigrationPlatformImport.Notes ||
               AppConfig.MigrationPlatformImport == MigrationPlatformImport.PST ||
               AppConfig.MigrationPlatformImport == MigrationPlatformImport.GroupWise ||
               AppConfig.MigrationPlatformImport == MigrationPlatformImport.Zimbra);
    }

    /// <summary>
    /// Gets a signature.
    /// </summary>
    /// <returns>the signature.</returns>
    private InternalSignature GetSignature()
    {
        // These factories are used by ExportSingle and ExportMultiple; each call yields a new
        // object built from the current configuration.
        return new InternalSignature(AppConfig);
    }

    /// <summary>
    /// Gets IMAP configuration.
    /// </summary>
    /// <returns>the IMAP.</returns>
    private InternalImapSettings GetImap()
    {
        return new InternalImapSettings(AppConfig);
    }

    /// <summary>
    /// Gets a Delegate user.
    /// </summary>
    /// <returns>the delegate.</returns>
    private InternalDelegateUser GetDelegate()
    {
        return new InternalDelegateUser(AppConfig);
    }

    /// <summary>
    /// Gets a Nickname.
    /// </summary>
    /// <returns>the Nickname.</returns>
    private InternalNickname GetNickname()
    {
        return new InternalNickname(AppConfig);
    }
}

/// <summary>
/// Represents a pair of values.
/// </summary>
/// <typeparam name="T0">Item 0.</typeparam>
/// <typeparam name="T1">Item1.</typeparam>
internal sealed class Pair2<T0, T1>
{
    /// <summary>
    /// The 1st item.
    /// </summary>
    private readonly T0 _first;

    /// <summary>
    /// The 2nd item.
    /// </summary>
    private readonly T1 _second;

    /// <summary>
    /// Initializes a new instance of the <see cref="Pair2{T0,T1}"/> class.
    /// </summary>
    /// <param name="item0">The 1st Item.</param>
    /// <param name="item1">The 2nd Item.</param>
    public Pair2(T0 item0, T1 item1)
    {
        _first = item0;
        _second = item1;
    }

    /// <summary>
    /// Gets the 1st item.
    /// </summary>
    /// <returns>The 1st item.</returns>
    public T0 First()
    {
        return _first;
    }

    /// <summary>
    /// Gets the 2nd item.
    /// </summary>
    /// <returns>The 2nd item.</returns>
    public T1 Second()
    {
        return _second;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // The as cast yields null for a null argument or any other type, so those compare unequal.
        // Otherwise both items are compared with their default equality comparers, which also
        // treat two null items as equal.
        var other = obj as Pair2<T0, T1>;
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return other != null
               && EqualityComparer<T0>.Default.Equals(_first, other._first)
               && EqualityComparer<T1>.Default.Equals(_second, other._second);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Order matters: the first hash is offset and multiplied before the second is added, so
        // swapping the two values generally changes the hash. Equal pairs always get equal hashes,
        // which keeps this consistent with Equals.
        var hash = -2039462260 + EqualityComparer<T0>.Default.GetHashCode(_first);
        return (hash * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(_second);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Null items are rendered as empty text, so a pair of null and 5 prints { First = , Second
        // = 5 }; the doubled braces in the format produce the literal braces.
        var first = _first != null ? _first.ToString() : null;
        var second = _second != null ? _second.ToString() : null;
        return string.Format(null, "{{ First = {0}, Second = {1} }}", first, second);
    }
}
