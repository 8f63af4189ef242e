/*
 * Recreates stored internal mail rules as rules in the target mailbox through the Exchange
 * connection. At construction it reads the mailbox's existing rules, converts each one to an
 * internal rule and keeps its hash. A stored rule whose hash matches one of these is recorded as a
 * 201 duplicate instead of being created. ImportMailboxRules loads every internal mail rule record
 * under the user's import name. Each rule is then created on the server and recorded with 200, or
 * recorded with 500 when creation fails, through the shared result helper using the same database
 * access that read the rules.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Helpers;
using mireza.Migration.Core.InternalObjects.MailboxRules;
using mireza.Migration.ExchangeWS.MailRules;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

namespace mireza.Migration.ExchangeWS.Import
{
    /// <summary>
    /// Handles mailbox rules importing
    /// </summary>
    public class ExchangeMailboxRulesImporter : IExchangeMailboxRulesImporter
    {
        private static readonly ILogger logger = LogManager.GetLogger(nameof(ExchangeMailboxRulesImporter));

        private readonly Core.Configuration configuration;
        private readonly ExchangeService service;
        private readonly IUserStatistics statistics;
        private readonly Core.UserConfiguration userConfiguration;
        private readonly IMailRulesBuilder mailRulesBuilder;
        private readonly string importName;
        /// <summary>
        /// Hashes of the rules present in the target mailbox when the importer was constructed.
        /// Only populateProcessedItemIds fills the set, so rules created later by this importer are
        /// not added.
        /// </summary>
        private HashSet<string> existingRuleHashes = new HashSet<string>();

        #region Constructors

        /// <summary>
        ///     Initializes an instance of the importer.
        /// </summary>
        /// <param name="configuration">Configuration object</param>
        /// <param name="statistics">User statistics</param>
        /// <param name="userConfiguration">User configuration</param>
        /// <param name="service">Exchange Web Services connection</param>
        /// <param name="mailRulesBuilder">Mail Rules Builder</param>
        public ExchangeMailboxRulesImporter(Configuration configuration,
                                                     IUserStatistics statistics, UserConfiguration userConfiguration,
                                                     ExchangeService service, IMailRulesBuilder mailRulesBuilder)
        {
            // Every dependency is required, and a null one fails construction with an
            // ArgumentNullException.
            this.configuration = configuration ?? throw new ArgumentNullException("The configuration cannot be null!"); 
            this.statistics = statistics ?? throw new ArgumentNullException("The statistics cannot be null!"); 
            this.userConfiguration = userConfiguration ?? throw new ArgumentNullException("The userConfiguration cannot be null!"); 
            this.service = service ?? throw new ArgumentNullException("The ExchangeService cannot be null!"); 
            this.mailRulesBuilder = mailRulesBuilder ?? throw new ArgumentNullException("The IMailRulesBuilder cannot be null!");

            this.importName = this.userConfiguration.ImportName;

            // Existing rules are read during construction and any failure is rethrown, so an
            // unreachable mailbox prevents the importer from being created.
            this.populateProcessedItemIds();
        }

        #endregion

        /// <summary>
        ///  Imports the mailbox rules
        /// </summary>
        /// <param name="mailboxRulesIds">List with IDs of all InternalMailboxRule objects that should be imported</param>
        public void ImportMailboxRules(List<string> mailboxRulesIds)
        {
            try
            {
                logger.Debug("Starting ImportMailboxRules");

                // The rules to import are chosen from the database as the entries whose path
                // equals the import name.
                IDbAccess db = DbAccessFactory.Create(this.configuration,
                                                        typeof(InternalMailRule), this.importName);
                var rows = db.GetEntries(ConstantStrings.PathField, this.importName);

                // The status is set to in progress once, before the loop; the rules are then
                // imported in the order the database returns them.
                this.statistics.UpdateStatus(ProcedureInfo.GetCurrentName(), MigrationState.InProgress);
                foreach (var internalDbEntry in rows)
                {
                    var internalMailRule = new InternalMailRule(this.configuration, this.importName);
                    internalMailRule.Load(internalDbEntry.Id);

                    this.importMailRule(internalMailRule, this.statistics, db);
                }
            }
            catch (Exception ex)
            {
                // An exception from the database read, or one escaping a single rule import, is
                // logged here and ends the whole run without being rethrown.
                logger.Error(ex, "Error in ImportMailboxRules");
            }
        }

        private void importMailRule(InternalMailRule internalMailboxRule, IUserStatistics statistics, IDbAccess db)
        {
            // A null rule is only logged, and no result is recorded for it.
            if(internalMailboxRule == null)
            {
                logger.Warn("Internal Mail Box Rule is null -> skiping to next...");
                return;
            }

            var mailRuleId = internalMailboxRule.Id;
            var ruleName = internalMailboxRule.DisplayName;

            try
            {                
                logger.Debug("Processing file " + internalMailboxRule.Id);

                // The stored rule's hash is compared with those of the mailbox's existing rules. A
                // match is recorded as 201 Duplicate and nothing is sent to the server.
                var hash = internalMailboxRule.GenerateHash();
                if (existingRuleHashes.Contains(hash))
                {
                    logger.Warn("Import of mail rule '{0}''s skipped - seems to be duplicate!", ruleName);
                    ItemResultsHelper.ProcessResults(this.configuration, db, statistics,
                                                     new List<BatchResult>()
                                                     {
                                                         new BatchResult(internalMailboxRule.Id, 201, "Duplicate", "Rule Display Name: " + internalMailboxRule.DisplayName,
                                                                         null, null)
                                                     },
                                                     MessageType.Other, null, this.importName);
                    return;
                }

                // Conversion happens inside the outer try, so a builder failure is recorded as a
                // 500 result.
                Rule mailRule = this.mailRulesBuilder.CreateMailRule(internalMailboxRule);

                var workDone = false;
                try
                {
                    this.service.CreateRule(mailRule);
                    workDone = true;
                }
                catch (ServiceRequestException indSRE)
                {
                    var desc = indSRE.Message;
                    var xml = indSRE.XmlMessage;

                    logger.Error(indSRE, "Internal mail rule not created! - Desc: {0} - xml: {1}", desc, xml);
                    throw indSRE;
                }
                catch (Exception adEX)
                {
                    logger.Error(adEX, "Internal mail rule not created!");
                    throw adEX;
                }

                if (workDone)
                {
                    // Success is recorded with code 200, with the rule's display name in the
                    // details.
                    ItemResultsHelper.ProcessResults(this.configuration, db, statistics,
                                                     new List<BatchResult>()
                                                     {
                                                          new BatchResult(internalMailboxRule.Id, 200, "Created successfully", "Rule Display Name: " + internalMailboxRule.DisplayName,
                                                            null, null)
                                                     },
                                                     MessageType.Other, null, this.importName);
                }
            }
            catch (Exception ex)
            {
                // Every failure for this rule, whether from conversion, creation or a rethrown
                // error, is recorded as a single 500 result carrying the exception message.
                logger.Error(ex, "File {0}, subject {1}", mailRuleId, ruleName);

                ItemResultsHelper.ProcessResults(this.configuration, db, statistics,
                                                    new List<BatchResult>()
                                                    {
                                                        new BatchResult(internalMailboxRule.Id, 500, ex.Message, "Rule Display Name: " + internalMailboxRule.DisplayName,
                                                                                                                                                            null, null)
                                                    },
                                                    MessageType.Other, null, this.importName);
            }
        }

        /// <summary>
        /// Converts each rule currently in the target mailbox to an internal rule and stores its
        /// hash; rules the builder returns null for are left out. A null rule list leaves the set
        /// empty.
        /// </summary>
        private void populateProcessedItemIds()
        {
            try
            {
                logger.Trace("Retrieving...");

                var rules = this.service.GetRules(0);

                if (rules == null)
                {
                    logger.Trace("No rules found");
                    return;
                }

                foreach (var RuleObj in rules)
                {
                    InternalMailRule rule = this.mailRulesBuilder.CreateInternalMailRule(RuleObj);

                    if (rule != null)
                    {
                        var generatedHash = rule.GenerateHash();
                        this.existingRuleHashes.Add(generatedHash);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Could not get the map of messages already uploaded to the recipient mailbox");
                // Rethrown so that construction fails rather than the importer running without
                // duplicate detection.
                throw;
            }
        }
    }
}
