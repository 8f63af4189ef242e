/*
 * Exports two mailbox settings, the out-of-office reply and the signature, from Exchange into the
 * migration's own store. Each export forms an item id from a format string and the user's import
 * name. An id already present in the migration history is reported as already migrated and
 * skipped. Otherwise the setting is read, converted, saved and reported with status 200, and any
 * exception is reported with status 500 instead of being thrown.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Linq;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;

internal sealed class UserSettingsExporter : ExchangeFolderExporter
{
    /// <summary>Where the user id goes in an item id format (filled by string.Format).</summary>
    private const string UserIdPlaceholder = "{0}";

    private readonly IMigrationHistoryWorkerManager _metadataManager;

    public UserSettingsExporter(Configuration config, ExchangeService exchangeService, mireza.Migration.Core.UserConfiguration user)
       : base(config)
    {
        this.exchangeService = exchangeService;
        _user = user;
        _userId = user.ImportName;
        // The history manager comes from the DI container and is what decides whether an item id
        // was migrated before.
        _metadataManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
    }

    private static readonly Logger s_Logger = LogManager.GetLogger("ExchangeWS");

    // The OWA user option that holds the HTML signature (a label of the exported signature).
    private const string WellknownSignaturePropertyName = "signaturehtml";

    /// <summary>
    /// The signature export runs only when ExchangeWsSignatures is enabled. On the Google Apps
    /// platform it only logs a warning and records no result.
    /// </summary>
    public void ExportSignatures(UserStatistics mStats)
    {
        if(_configuration.ExchangeWsSignatures)
        {
            if(_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
            {
                s_Logger.Warn("GoogleUnified does not support signatures");
            }
            else
            {
                // The interpolation inserts the literal "{0}", so ExportSignature's string.Format
                // later turns it into, for example, "u1_signature_unifieduserconfigurationhelper"
                // for user "u1". The second argument only labels logs and results.
                ExportSignature(mStats, $"{UserIdPlaceholder}_signature_unifieduserconfigurationhelper", new Guid("62363061-3734-3035-2d37-353935640000").ToString() + "/" + WellknownSignaturePropertyName);
            }
        }
    }

    public void ExportOutOfOffice(UserStatistics mStats, string name)
    {
        if(_configuration.ExchangeWsOutOfOffice)
        {
            // For user "u1" this yields the id "u1_signature_outofoffice"; name is the mailbox
            // whose out-of-office settings are fetched.
            ImportOutOfOfficeSettingsItem(mStats, string.Format("{0}_signature_outofoffice", UserIdPlaceholder), name, "OutOfOffice");
        }
    }

    private void ImportOutOfOfficeSettingsItem(UserStatistics mStats, string signatureFormat, string user, string itemName)
    {
        var id = string.Format(signatureFormat, _userId);
        s_Logger.Debug("ExchangeWS: {0}, {1}", itemName, id);

        // An id found in the history ends the export here, so a rerun does not save the same
        // settings twice.
        if(_metadataManager.HadHistoryResult(_configuration, _userId, id))
        {
            s_Logger.Debug("AlreadyMigrated: {0}", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, mStats, id, _userId, MessageType.Other, true);

            return;
        }

        try
        {
            // Missing reply messages or languages become empty strings, and both reply texts have
            // their HTML stripped. Start and end times are stored as UTC strings. State and
            // audience are cast across enum types by underlying value.
            var ooo = exchangeService.GetOutOfOffice(user, 0);

            var converted = new InternalOutOfOffice(_configuration)
            {
                Id = id,
                UserId = _userId,
                InternalReply = StringUtil.StripHtmlAgility(ooo.OutOfOffice.InternalReply.Message ?? string.Empty),
                InternalReplyLanguage = ooo.OutOfOffice.InternalReply.Language ?? string.Empty,
                ExternalReply = StringUtil.StripHtmlAgility(ooo.OutOfOffice.ExternalReply.Message ?? string.Empty),
                ExternalReplyLanguage = ooo.OutOfOffice.ExternalReply.Language ?? string.Empty,
                StartTime = ooo.OutOfOffice.Duration.StartTime.ToUniversalTime().ToString(),
                EndTime = ooo.OutOfOffice.Duration.EndTime.ToUniversalTime().ToString(),
                Subject = ResourceLoader.GetString("uiMigrationSubjectOutOfOffice"),
                State = (global::mireza.Migration.Core.InternalOutOfOffice.OutOfOfficeState)ooo.OutOfOffice.State,
                Audience = (global::mireza.Migration.Core.InternalOutOfOffice.ExternalAudience)ooo.ExternalAudience
            };
            converted.Save();

            s_Logger.Debug("ExchangeWS: {0} SAVED", itemName);
            ItemResult.SaveOtherExportResult(_configuration, mStats, id, _userId, itemName, null, 200);
        }
        catch(Exception lExc)
        {
            s_Logger.Warn(lExc, "ImportOutOfOfficeSettingsItem: {0} {1}", itemName, lExc.Message);
            ItemResult.SaveOtherExportResult(_configuration, mStats, id, _userId, itemName, lExc, 500);
        }
    }

    /// <summary>
    /// Reads the user configuration and picks three entries by the first value of their key:
    /// plain-text body, HTML body and the auto-add flag. A signature is saved only when at least
    /// one body is non-empty. When both are empty, or the configuration or its entries are null,
    /// nothing is saved and no result is recorded.
    /// </summary>
    public void ExportSignature(UserStatistics mStats, string signatureFormat, string property)
    {
        var id = string.Format(signatureFormat, _userId);
        s_Logger.Debug("ExchangeWS: {0}, {1}", property, id);

        if(_metadataManager.HadHistoryResult(_configuration, _userId, id))
        {
            s_Logger.Debug("AlreadyMigrated: {0}", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, mStats, id, _userId, MessageType.Other, true);
            return;
        }

        try
        {
            // These stay null when the configuration or its entries are absent. The save test
            // treats null and empty the same way.
            string signatureValue = null;
            string htmlSignatureValue = null;
            Independentsoft.Exchange.UserConfiguration config;

            var autoAddSignature = false;

            config = exchangeService.GetUserConfiguration(0);

            if(config is not null)
            {
                if(config.Entries is not null)
                {
                    var entriesArray = config.Entries.ToArray();

                    // The Any() check keeps the lookup from indexing an empty key-value list.
                    var signatureEntry = Array.Find(entriesArray, v => v.Key.Values.Any() && v.Key.Values[0] == "MigratedSignatures.UnifiedConfig.PlainTextBody");
                    if(signatureEntry is not null && signatureEntry.Value is not null && signatureEntry.Value.Values is not null && signatureEntry.Value.Values.Count > 0)
                    {
                        signatureValue = signatureEntry.Value.Values[0];
                    }
                    else
                    {
                        signatureValue = string.Empty;
                    }

                    var htmlSignatureEntry = Array.Find(entriesArray, v => v.Key.Values.Any() && v.Key.Values[0] == "MigratedSignatures.UnifiedConfig.HTMLBody");
                    if(htmlSignatureEntry is not null && htmlSignatureEntry.Value is not null && htmlSignatureEntry.Value.Values is not null && htmlSignatureEntry.Value.Values.Count > 0)
                    {
                        htmlSignatureValue = htmlSignatureEntry.Value.Values[0];
                    }
                    else
                    {
                        htmlSignatureValue = string.Empty;
                    }

                    var autoSignatureEntry = Array.Find(entriesArray, v => v.Key.Values.Any() && v.Key.Values[0] == "MigratedSignatures.UnifiedConfig.AutoAddSignature");
                    if(autoSignatureEntry is not null && autoSignatureEntry.Value is not null && autoSignatureEntry.Value.Values is not null && autoSignatureEntry.Value.Values.Count > 0 && !string.IsNullOrEmpty(autoSignatureEntry.Value.Values[0]))
                    {
                        // bool.TryParse leaves autoAddSignature false when the stored text is not
                        // "true" or "false", ignoring case.
                        _ = bool.TryParse(autoSignatureEntry.Value.Values[0], out autoAddSignature);
                    }
                }
            }

            if(!string.IsNullOrEmpty(htmlSignatureValue) || !string.IsNullOrEmpty(signatureValue))
            {
                var converted = new InternalSignature(_configuration)
                {
                    Id = id,
                    UserId = _userId,
                    Value = signatureValue,
                    HtmlSignature = htmlSignatureValue,
                    AutoAddSignature = autoAddSignature.ToString()
                };
                converted.Save();

                s_Logger.Debug("ExchangeWS: {0} SAVED", property);
                ItemResult.SaveOtherExportResult(_configuration, mStats, id, _userId, property, null, 200);
            }
        }
        catch(Exception lExc)
        {
            // Any failure while reading or saving is recorded as a 500 result under the property
            // label, and the exception is not rethrown.
            s_Logger.Warn(lExc, "ImportItem: {0} {1}", property, lExc.Message);
            ItemResult.SaveOtherExportResult(_configuration, mStats, id, _userId, property, lExc, 500);
        }
    }
}
