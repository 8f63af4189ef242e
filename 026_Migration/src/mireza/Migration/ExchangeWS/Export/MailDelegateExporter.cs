/*
 * Collects a mailbox's send-as, send-on-behalf and full-access delegates into one internal
 * delegate settings record, and records a result for each delegate. ProcessDelegates first merges
 * the source lists into the record, skipping delegates already in the migration history or already
 * present. It then saves the record and records results with code 200, or with 500 if the save
 * throws. The history lookup in isAlreadyMigratedItem also saves an already-migrated result, so
 * every check changes the stored results and statistics. The record lives for the instance's
 * lifetime, so delegates from repeated calls accumulate.
 */
using mireza.Common;
using mireza.Common.DI;
using static mireza.Common.ThrowIf;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Helpers;

namespace mireza.Migration.ExchangeWS.Export
{
    /// <summary>
    /// Handles the export of mail delegate settings from Exchange
    /// </summary>
    public class MailDelegateExporter
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetLogger(nameof(MailDelegateExporter));
        private readonly Migration.Core.Configuration configuration;
        private readonly string mailboxUserId;
        private readonly IMigrationHistoryWorkerManager migrationChecker;
        /// <summary>
        /// Statistics for the mailbox user, loaded once in the constructor and stamped with this
        /// machine's name as SlaveId.
        /// </summary>
        private readonly Migration.Core.UserStatistics statistics;

        /// <summary>
        /// Target record built in the constructor for the mailbox user. importDelegates adds to its
        /// lists and ProcessDelegates saves it.
        /// </summary>
        private InternalMailDelegateSettings internalDelegateSettings = null;
        
        public MailDelegateExporter(mireza.Migration.Core.Configuration configuration, string userId)
        {
            Argument.IsNull(configuration, nameof(configuration));
            Argument.IsEmpty(userId, nameof(userId));

            this.configuration = configuration;
            this.mailboxUserId = userId;

            // The history checker is resolved once and then used for every delegate lookup.
            this.migrationChecker = DIProvider.Resolve<IMigrationHistoryWorkerManager>();

            this.statistics = StatisticsManager.GetUserStatistics(configuration, userId);
            this.statistics.SlaveId = Environment.MachineName;

            internalDelegateSettings = new InternalMailDelegateSettings(configuration, userId);
        }

        public void ProcessDelegates(InternalMailDelegateSettings srcDelegates, string email)
        {
            Argument.IsNull(srcDelegates, nameof(srcDelegates));
            Argument.IsEmpty(email, nameof(email));

            // Merging happens outside the try, so an exception while merging propagates and no
            // result is recorded.
            this.importDelegates(srcDelegates, email);

            try
            {
                internalDelegateSettings.Save();
                // Results are recorded only after the save, so their code reflects whether the
                // save succeeded.
                this.recordMailDelegateResults(200);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Cannot save delegate settings for user '{0}'", email);
                this.recordMailDelegateResults(500);
            }
        }

        private void recordMailDelegateResults(int itemResult)
        {
            // Results cover the merged lists held in the saved record, not the source lists, so
            // delegates skipped while merging get no entry from this call.
            RecordMailDelegateItemExportResult(SendAsUtils.DelegateTypeExchange, internalDelegateSettings.SendAsDelegates, itemResult);
            RecordMailDelegateItemExportResult(SendOnBehalfUtils.DelegateTypeExchange, internalDelegateSettings.SendOnBehalfDelegates, itemResult);
            RecordMailDelegateItemExportResult(FullAccessUtils.DelegateTypeExchange, internalDelegateSettings.FullAccessDelegates, itemResult);

        }

        /// <summary>
        /// Each delegate is identified by an item ID built from its delegate type and address. An
        /// empty delegate list records nothing.
        /// </summary>
        public void RecordMailDelegateItemExportResult(string delegateType, List<string> delegates, int itemResult)
        {
            Argument.IsEmpty(delegateType, nameof(delegateType));
            Argument.IsNull(delegates, nameof(delegates));
            Argument.IsNull(itemResult, nameof(itemResult));


            foreach (var single in delegates)
            {
                var itemId = MailDelegateHelper.BuildItemId(delegateType, single);

                // if an error occured, save results and do not check history!
                if (itemResult == 500)
                {
                    ItemResult.SaveOtherExportResult(this.configuration, this.statistics, itemId,
                                                                this.mailboxUserId, ConstantStrings.MailDelegateExportError + delegateType,
                                                                null, itemResult, null);
                    continue;
                }

                // With any other code, a result is saved only for delegates not in history. For
                // those that are, the lookup itself has already saved an already-migrated result.
                if (!this.isAlreadyMigratedItem(delegateType, single))
                {
                    ItemResult.SaveOtherExportResult(this.configuration, this.statistics, itemId,
                                                                this.mailboxUserId, ConstantStrings.MailDelegateExportError + delegateType,
                                                                null, itemResult, null);
                    continue;
                }
            }
        }

        private void importDelegates(InternalMailDelegateSettings srcDelegates, string email)
        {
            // The record's mailbox identity is overwritten with the given email on each call.
            internalDelegateSettings.MailboxIdentity = email;

            // send as
            foreach (var singleDelegate in srcDelegates.SendAsDelegates)
            {
                // The history check runs first, so it happens, and may save an already-migrated
                // result, even for a delegate that is already in the list. The debug message says
                // duplicate in both cases.
                if (!this.isAlreadyMigratedItem(SendAsUtils.DelegateTypeExchange, singleDelegate) &&
                         !internalDelegateSettings.SendAsDelegates.Contains(singleDelegate))
                {
                    internalDelegateSettings.SendAsDelegates.Add(singleDelegate);
                }
                else
                {
                    logger.Debug("Duplicate SendAs delegate found: '{0}' skipping user '{1}'", singleDelegate, email);
                }
            }

            // send on behalf
            foreach (var singleDelegate in srcDelegates.SendOnBehalfDelegates)
            {
                // A send-on-behalf entry may hold several comma-separated addresses. Empty pieces
                // are dropped, so an entry made only of commas yields no pieces and is skipped
                // silently.
                string[] split = singleDelegate.Split(ConstantStrings.CommaChar.ToString(), StringSplitOptions.RemoveEmptyEntries);

                if (CollectionGuards.ArrayHasItems(split))
                {
                    // Exactly one piece means a plain address. The whole entry string, not the
                    // split piece, is what gets checked and stored.
                    if (split.Count() == 1)
                    {
                        // Single case (nominal)

                        if (!this.isAlreadyMigratedItem(SendOnBehalfUtils.DelegateTypeExchange, singleDelegate) && 
                                !internalDelegateSettings.SendOnBehalfDelegates.Contains(singleDelegate))
                        {
                            internalDelegateSettings.SendOnBehalfDelegates.Add(singleDelegate);
                        }
                        else
                        {
                            logger.Debug("Duplicate SendOnBehalf delegate found: '{0}' skipping user '{1}'", singleDelegate, email);
                        }
                    }
                    else
                    {
                        var anonymous = split.First();
                        var atIndex = anonymous.IndexOf(ConstantStrings.AtSign);
                        logger.Warn(ConstantStrings.SendOnBehalfNotExpectedFormat, atIndex >= 0 ? anonymous.Substring(0, atIndex) : anonymous);
                        continue;
                    }

                }
            }

            // full access
            foreach (var singleDelegate in srcDelegates.FullAccessDelegates)
            {
                // Full-access delegates follow the same history-then-duplicate check as send-as
                // delegates.
                if (!this.isAlreadyMigratedItem(FullAccessUtils.DelegateTypeExchange, singleDelegate) &&
                         !internalDelegateSettings.FullAccessDelegates.Contains(singleDelegate))
                {
                    internalDelegateSettings.FullAccessDelegates.Add(singleDelegate);
                }
                else
                {
                    logger.Debug("Duplicate FullAccess delegate found: '{0}' skipping user '{1}'", singleDelegate, email);
                }
            }
        }

        /// <summary>
        /// Returns true when the history already holds this delegate's item ID, and in that case
        /// also saves an already-migrated result to the statistics.
        /// </summary>
        private bool isAlreadyMigratedItem(string delegateType, string delegateEmail)
        {
            bool result = false;

            var itemId = MailDelegateHelper.BuildItemId(delegateType, delegateEmail);

            if (migrationChecker.HadHistoryResult(this.configuration, this.mailboxUserId, itemId))
            {
                logger.Debug(ConstantStrings.ItemAlreadyHadBeenHandledKey, itemId);
                ItemResult.SaveAlreadyMigratedResult(this.configuration, this.statistics,
                                                            itemId, this.mailboxUserId, MessageType.Other,
                                                            true, true);
                result = true;
            }
            return result;
        }
    }
}
