/*
 * Reads the source mailbox's rules through the Exchange connection and stores each eligible one as
 * an internal mail rule record. A rule is skipped when it is null, has no ID, is in error, is
 * unsupported or is disabled. A rule already in the migration history is also skipped, and in that
 * case an already-migrated result is recorded. Each remaining rule is converted by the rules
 * builder, saved and reported to the import monitor. After the loop, the monitor post-processes
 * the stored IDs for the mail rule type.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects.MailboxRules;
using NLog;
using System;
using System.Collections.Generic;

namespace mireza.Migration.ExchangeWS.Export
{
    /// <summary>
    ///   Exporter of the user mailbox rules
    /// </summary>
    public class ExchangeMailboxRulesExporter : IExchangeMailboxRulesExporter
    {
        private static readonly ILogger logger = LogManager.GetLogger(nameof(ExchangeMailboxRulesExporter));

        private readonly string userId;
        private readonly Configuration configuration;
        private readonly ExchangeService exchangeService;
        private readonly Migration.Core.Interfaces.IImportMonitor importMonitor;
        private readonly MailRules.IMailRulesBuilder mailRulesBuilder;

        #region Constructors

        /// <summary>
        /// Initializes an instance of the exporter
        /// </summary>
        /// <param name="userId">User ID</param>
        /// <param name="configuration">Configuration object</param>
        /// <param name="service">Exchange Web Services connection</param>
        /// <param name="mailRulesBuilder">Mail Rules Builder</param>
        /// <param name="importMonitor">Queue item manager</param>
        public ExchangeMailboxRulesExporter(string userId, Configuration configuration,
                                            ExchangeService service, MailRules.IMailRulesBuilder mailRulesBuilder,
                                            Migration.Core.Interfaces.IImportMonitor importMonitor)
        {
            // All five dependencies are required: a null one fails construction with an
            // ArgumentNullException naming it.
            this.exchangeService = service ?? throw new ArgumentNullException(nameof(service));
            this.userId = userId ?? throw new ArgumentNullException(nameof(userId));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            this.mailRulesBuilder = mailRulesBuilder ?? throw new ArgumentNullException(nameof(mailRulesBuilder));
        }

        #endregion 

        #region IExchangeMailboxRulesExporter

        /// <summary>
        /// Downloads the mailbox rules
        /// </summary>
        /// <param name="statistics">User statistics</param>
        public void ProcessMailboxRules(IUserStatistics statistics)
        {
            // Rules are handled one at a time. A failure during conversion or saving is recorded
            // inside exportRule and does not stop the loop.
            foreach (var rule in exchangeService.GetRules(0))
            {
                this.exportRule(rule, statistics);
            }

            // post process generated GUIDs
            importMonitor.ProcessStoredIds(statistics, MessageType.MailRule);
        }

        #endregion

        private void exportRule(Independentsoft.Exchange.Rule rule, IUserStatistics statistics)
        {
            if (rule == null)
            {
                return;
            }

            var ruleId = rule.Id;

            if (String.IsNullOrEmpty(ruleId))
            {
                logger.Warn("Skipping mail rule without ID");
                return;
            }

            logger.Debug("Processing mail rule {0}", ruleId);

            ItemResultExport ir;
            var ruleName = rule.DisplayName;

            if (rule.IsInError)
            {
                logger.Warn("Skipping mail rule {0} in error", ruleName);
                return;
            }

            if (rule.IsNotSupported)
            {
                logger.Warn("Skipping mail rule {0} unsupported", ruleName);
                return;
            }

            if (!rule.IsEnabled)
            {
                logger.Warn("Skipping mail rule {0} disabled", ruleName);
                return;
            }

            // History is checked before the internal store. A rule found there is reported as
            // already migrated, with its display name in the details, and never reaches
            // conversion.
            if (DIProvider.Resolve<Core.IMigrationHistoryWorkerManager>().HadHistoryResult(this.configuration,
                                                                                              this.userId,
                                                                                              ruleId))
            {
                logger.Debug("Item {0} already processed - skipping", ruleId);

                ItemResult.SaveAlreadyMigratedResult(this.configuration, statistics,
                                                           ruleId, this.userId, MessageType.Other,
                                                           true, true,
                                                           "Rule Display Name: " + ruleName + " - isCorrupt");
                return;
            }

            var result = false;
            // The result record is created for every rule that passes the filters, but it is saved
            // only on the success or failure paths below.
            ir = ItemExporterBase.GetItemResultExport(this.configuration, ruleId,
                                                            this.userId, MessageType.Other);

            try
            {
                // A rule already stored as an internal mail rule is marked 201 Duplicate. Because
                // result stays false on that path, the record is neither saved nor counted.
                if (!this.isMigratedItem(ruleId, this.userId))
                {
                    var eRule = this.mailRulesBuilder.CreateInternalMailRule(rule);

                    if (eRule == null)
                    {
                        throw new ArgumentNullException("Internal mail rule not created!");
                    }

                    ir.Details = "Rule Display Name: " + ruleName + " - isCorrupt";

                    // The save's return value decides whether success is recorded; a false return
                    // records nothing.
                    result = eRule.Save();
                }
                else
                {
                    ir.Code = 201;
                    ir.Reason = "Duplicate";
                }

                if (result)
                {
                    ir.Save(true, true);
                    statistics.OtherExportSuccess++;

                    // Each saved rule is reported to the monitor as a mail rule, while its item
                    // result uses MessageType.Other.
                    importMonitor?.CheckImport(ruleId, 0, statistics, MessageType.MailRule);
                }
            }
            catch (Exception ex)
            {
                // Conversion, save and monitor failures all end up here: the failure counter
                // rises, and a 500 result with the exception message is saved.
                statistics.OtherExportFailure++;

                ir.Code = 500;
                ir.Reason = ex.Message;
                ir.Save(true, true);
                logger.Error(ex, "File {0}", ruleId);
            }
        }

        /// <summary>
        /// Checks the internal store by building a rule with only the given ID set and asking
        /// whether it exists.
        /// </summary>
        private bool isMigratedItem(string itemId, string userId)
        {
            var r = new InternalMailRule(configuration, userId);
            r.Id = itemId;

            return r.Exists();
        }
    }
}
