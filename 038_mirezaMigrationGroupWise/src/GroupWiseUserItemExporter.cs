/*
 * Exports three kinds of per-user GroupWise account settings through the COM interop types: the
 * default signature, delegate rights and mail rules. Each public Export method runs on its own,
 * and only when its configuration switch is on. It turns what it reads into an InternalSignature,
 * InternalDelegateUser or InternalFilter, saves it, and records a result line in the given
 * UserStatistics through ItemResult. Before each item it asks the migration history manager
 * whether that item id was already migrated, and if so records an already-migrated result and
 * skips the item. BuildRule rewrites rule filter text into a condition string, and every COM
 * object obtained along the way is handed to ComObjectReleaseUtil.Release in a finally block.
 */
using mireza.Common;
using NLog;
using System;
using System.Linq;
using System.Text;
using mireza.Common.DI;

namespace mireza.Migration.GroupWise
{
    using System.Collections.Generic;
    using mireza.Migration.Core;
    using Interop.AdminTypeLibrary;
    using Interop.GroupwareTypeLibrary;

    /// <summary>
    /// Holds one user's configuration, GroupWise account and id. The three Export methods only read
    /// these fields, so they can be called in any order and none depends on state left by another.
    /// </summary>
    internal class GroupWiseUserItemExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseUserItemExporter");

        /// <summary>
        /// Resolved once in the constructor. Every history check tests it for null first, so when
        /// it is null no item is skipped as already migrated.
        /// </summary>
        private readonly IMigrationHistoryWorkerManager _migrationHistoryManager;

        /// <summary>
        /// The user's GroupWise account COM object, supplied by the caller. The class reads from it
        /// and casts it to Account9 for rules, but never releases it, so its lifetime stays with
        /// the caller.
        /// </summary>
        private Account8 _account;

        private Configuration _configuration;

        /// <summary>
        /// Forms the suffix of every item id this class builds, such as AccountSignature_ followed
        /// by this value, so ids differ between users.
        /// </summary>
        private string _userId;



        public GroupWiseUserItemExporter(Configuration configuration, Account8 account, String userId)
        {
            _configuration = configuration;
            _account = account;
            _userId = userId;
            _migrationHistoryManager =
                DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        }

        /// <summary>
        /// Exports the default GroupWise signature as one InternalSignature. The early returns
        /// record no result: a null account, a missing collection, a missing default signature or
        /// an empty body. A display flag of None exports nothing. Failures inside the try,
        /// including the length limit, are saved as a 500 result.
        /// </summary>
        public void ExportUserSignature(UserStatistics statistics)
        {
            if (_configuration.GroupWiseSignature)
            {
                _logger.Debug("Exporting user signature");
                // A fixed id per user, so a rerun finds the earlier result in history and takes
                // the skip branch below.
                string itemId = "AccountSignature_" + _userId;
                if (_migrationHistoryManager != null &&
                    _migrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
                {
                    _logger.Debug("Item with id '{ItemId}' has already been migrated, skipping", itemId);
                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId,
                       MessageType.Other);
                    return;
                }

                // Declared outside the try so the finally block can release whichever of them was
                // obtained, including on the early returns.
                Signatures gwSignatures = null;
                Signature gwSignature = null;
                try
                {
                    _logger.Debug("Process Signature");
                    if (_account == null)
                    {
                        _logger.Warn("Signature Account is null");
                        return;
                    }

                    // Both start empty; at most one of them is filled below, depending on the
                    // signature type.
                    var htmlSig = string.Empty;
                    var textSig = string.Empty;
                    _logger.Debug("Signature display flag is set to: {AccountSignatureDisplayFlag}",
                        _account.SignatureDisplayFlag);
                    // The None flag means no signature is read at all. Any other flag continues,
                    // and only the NewMails flag later turns AutoAddSignature on.
                    if (_account.SignatureDisplayFlag != SignatureAutoDisplayConstants.egwSignatureAutoDisplayNone)
                    {
                        gwSignatures = _account.Signatures;
                        _logger.Debug("Obtained signature collection");
                        if (gwSignatures == null)
                        {
                            _logger.Warn("Signature collection is null");
                            return;
                        }

                        gwSignature = gwSignatures.GetDefault();
                        _logger.Debug("Obtained default signature");
                        if (gwSignature == null)
                        {
                            _logger.Warn("Default signature is null");
                            return;
                        }

                        // An empty byte array is treated the same as a null body.
                        if (gwSignature.Body == null || !gwSignature.Body.Any())
                        {
                            _logger.Warn("Default signature body is null");
                            return;
                        }

                        _logger.Debug("Signature Type: {GwSigType}", gwSignature.Type);
                        // Only the HTML and plain types fill a value. Any other type leaves both
                        // strings empty, so nothing is saved and no result is written.
                        if (gwSignature.Type == SignatureTypeConstants.egwSignatureTypeHtml)
                        {
                            _logger.Debug("Raw signature:\n{SigBody}", Encoding.UTF8.GetString(gwSignature.Body));
                            var offendingStrings =
                                new List<KeyValuePair<String, String>>()
                                {
                                    new KeyValuePair<string, string>("=E2=80=9E", "=E2=80=90")
                                };
                            // The body bytes and one string pair go to MimeUtils.GetMimeHtml,
                            // whose return value becomes the HTML signature. The plain branch
                            // instead decodes the bytes as UTF-8.
                            htmlSig = MimeUtils.GetMimeHtml(gwSignature.Body, offendingStrings);
                        }
                        else if (gwSignature.Type == SignatureTypeConstants.egwSignatureTypePlain)
                            textSig = Encoding.UTF8.GetString(gwSignature.Body);

                        _logger.Debug("Html Signature: {HtmlSig}", htmlSig);
                        _logger.Debug("Text Signature: {TextSig}", textSig);

                        // Only the HTML text is measured, so a plain-text signature of any length
                        // passes. The exception is caught below and saved as a 500 result for this
                        // item.
                        if (htmlSig.Length > 2000)
                            throw new GroupWiseExporterException(
                                "Signatures longer than 2000 characters cannot be migrated");

                        //Save signature resource item
                        if (!string.IsNullOrEmpty(htmlSig) || !string.IsNullOrEmpty(textSig))
                        {
                            // Both Value and HtmlSignature are always set, and one of them may be
                            // an empty string.
                            var signature = new InternalSignature(_configuration);
                            signature.Id = itemId;
                            signature.UserId = _userId;
                            signature.Value = textSig;
                            signature.HtmlSignature = htmlSig;
                            // Stored as the string form of a bool. It is "True" only for the
                            // NewMails display flag; any other flag that got this far gives
                            // "False".
                            signature.AutoAddSignature = (_account.SignatureDisplayFlag ==
                                                          SignatureAutoDisplayConstants
                                                              .egwSignatureAutoDisplayNewMails).ToString();
                            signature.Save();
                            // Status 200 marks success; the catch below records the same id with
                            // status 500 and the exception.
                            ItemResult.SaveOtherExportResult(_configuration, statistics, itemId,
                                _userId, "Account Signature", null, 200, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error exporting signature: {ExMessage}", ex.Message);
                    ItemResult.SaveOtherExportResult(_configuration, statistics, itemId,
                        _userId, "Account Signature", ex, 500, null);
                }
                finally
                {
                    // Runs on every exit path, including the early returns inside the try.
                    ComObjectReleaseUtil.Release(ref gwSignatures);
                    ComObjectReleaseUtil.Release(ref gwSignature);
                }
            }
        }

        /// <summary>
        /// Writes one InternalDelegateUser per usable entry of the account's rights collection, and
        /// only for an account that is not proxied. Each entry has its own try, so one failing
        /// delegate is recorded and the loop moves on. A failure while reading the collection
        /// itself is recorded once under AccountDelegates_ followed by the user id.
        /// </summary>
        public void ExportAccountDelegates(UserStatistics statistics)
        {
            if (_configuration.GroupWiseDelegateUsers)
            {
                _logger.Debug("Exporting account delegates");

                _logger.Debug("Proxied account: {AccountProxied}", _account.Proxied);
                // A proxied account exports no delegates and records no result.
                if (_account.Proxied == false)
                {
                    AccountRightsCollection accountRights = null;
                    try
                    {
                        // Obtained inside the try so a failure reading it reaches the outer catch,
                        // and the finally still releases whatever was assigned.
                        accountRights = _account.AccountRights;
                        _logger.Debug("Got AccountRightsCollection");
                        if (accountRights == null)
                        {
                            _logger.Warn("AccountRightsCollection is null");
                            return;
                        }

                        _logger.Debug("Iterating AccountRightsCollection with count of: {AccountRightsCount}", accountRights.Count);
                        // The collection is read with 1-based indices, 1 through Count, so a Count
                        // of 3 visits items 1, 2 and 3.
                        for (int i = 1; i < accountRights.Count + 1; i++)
                        {
                            // Kept outside the inner try so the catch below can name the delegate
                            // when the address was read before the failure.
                            string resolvedEmailAddress = null;
                            // The id uses the entry's position, not its address, so matching
                            // against history on a rerun relies on the collection listing
                            // delegates in the same order.
                            var itemId = $"AccountDelegate_{i}_{_userId}";
                            if (_migrationHistoryManager != null &&
                                _migrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
                            {
                                _logger.Debug("Item with id '{ItemId}' has already been migrated, skipping", itemId);
                                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId,
                                    MessageType.Other);
                                continue;
                            }

                            try
                            {
                                // Created before the rights are read; it is saved only if the
                                // address resolves below.
                                var internalDelegateUser = new InternalDelegateUser(_configuration);
                                internalDelegateUser.Id = itemId;
                                internalDelegateUser.UserId = _userId;
                                AccountRights rights = null;
                                try
                                {
                                    rights = accountRights.Item(i);
                                    // Entries that are null, have no address or grant no right at
                                    // all are skipped without any result record.
                                    if (rights != null && rights.Address != null && HasAnyRights(rights))
                                    {
                                        _logger.Debug("AccountRights ReadMailPhone: {RightsReadMailPhone}", rights.ReadMailPhone);
                                        _logger.Debug("AccountRights WriteMailPhone: {RightsWriteMailPhone}", rights.WriteMailPhone);
                                        _logger.Debug("AccountRights ReadAppointments: {RightsReadAppointments}", rights.ReadAppointments);
                                        _logger.Debug("AccountRights WriteAppointments: {RightsWriteAppointments}", rights.WriteAppointments);
                                        _logger.Debug("AccountRights ReadNotes: {RightsReadNotes}", rights.ReadNotes);
                                        _logger.Debug("AccountRights WriteNotes: {RightsWriteNotes}", rights.WriteNotes);
                                        _logger.Debug("AccountRights ReadTasks: {RightsReadTasks}", rights.ReadTasks);
                                        _logger.Debug("AccountRights WriteTasks: {RightsWriteTasks}", rights.WriteTasks);

                                        _logger.Debug("AccountRights.EmailAddress : {RightsAddressEmailAddress}", rights.Address.EmailAddress);
                                        resolvedEmailAddress = rights.Address.EmailAddress;
                                        string gwDelegateResolvedAddress = null;
                                        _logger.Debug("Attempting to resolve delegate to ImportName");
                                        // Maps the GroupWise address to the migrated user's import
                                        // address. If no user matches, the delegate is dropped
                                        // with no result record.
                                        if (GroupWiseUserResolver.GetDelegate(_configuration,
                                                resolvedEmailAddress, ref gwDelegateResolvedAddress))
                                        {
                                            _logger.Debug("Found ImportName: {ResolvedAddress}", gwDelegateResolvedAddress);
                                            internalDelegateUser.Value = gwDelegateResolvedAddress;
                                            // Each folder's read and write pair maps to one
                                            // permission level; for example, read-only appointment
                                            // rights give Reviewer for the calendar.
                                            internalDelegateUser.CalendarFolderPermissionLevel =
                                                GetPermissionLevel(rights.ReadAppointments, rights.WriteAppointments);
                                            internalDelegateUser.InboxFolderPermissionLevel =
                                                GetPermissionLevel(rights.ReadMailPhone, rights.WriteMailPhone);
                                            internalDelegateUser.TasksFolderPermissionLevel =
                                                GetPermissionLevel(rights.ReadTasks, rights.WriteTasks);
                                            internalDelegateUser.NotesFolderPermissionLevel =
                                                GetPermissionLevel(rights.ReadNotes, rights.WriteNotes);
                                            internalDelegateUser.Save();
                                            _logger.Debug("InboxFolderPermissionLevel for '{ResolvedAddress}' is '{DelegateUserInboxFolderPermissionLevel}'",
                                                gwDelegateResolvedAddress, internalDelegateUser.InboxFolderPermissionLevel);
                                            ItemResult.SaveOtherExportResult(_configuration, statistics,
                                                itemId,
                                                _userId, $"Account Delegate: {gwDelegateResolvedAddress}", null, 200, null);
                                        }
                                    }
                                }
                                finally
                                {
                                    // Releases each entry's rights object before the next index is
                                    // read, whether or not the entry was exported.
                                    ComObjectReleaseUtil.Release(ref rights);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn(ex, "Error exporting individual account delegate: {ExMessage}", ex.Message);
                                // Uses the address when it was read before the failure, otherwise
                                // a fixed placeholder label.
                                ItemResult.SaveOtherExportResult(_configuration, statistics, itemId,
                                    _userId,
                                    resolvedEmailAddress == null
                                        ? "Account Delegate: Unknown address"
                                        : $"Account Delegate: {resolvedEmailAddress}", ex, 500, null);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached only when reading the collection fails outside the per-entry
                        // try. It is recorded under an AccountDelegates_ id rather than a
                        // per-entry one.
                        _logger.Warn(ex, "Error exporting account delegates: " + ex.Message);
                        ItemResult.SaveOtherExportResult(_configuration, statistics,
                            "AccountDelegates_" + _userId, _userId, "Account Delegates", ex, 500, null);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref accountRights);
                    }
                }
            }
        }

        /// <summary>
        /// Write outranks read: write alone or both give Editor, read alone gives Reviewer, and
        /// neither gives None.
        /// </summary>
        private static InternalDelegateUser.DelegateFolderPermissionLevel GetPermissionLevel(bool read, bool write)
        {
            if (write)
                return InternalDelegateUser.DelegateFolderPermissionLevel.Editor;
            if (read)
                return InternalDelegateUser.DelegateFolderPermissionLevel.Reviewer;
            return InternalDelegateUser.DelegateFolderPermissionLevel.None;
        }

        /// <summary>
        /// True when at least one of the eight read or write flags is set; an entry with all eight
        /// false is skipped by the caller.
        /// </summary>
        private static bool HasAnyRights(AccountRights rights)
        {
            return rights.WriteMailPhone || rights.ReadMailPhone || rights.WriteAppointments || 
                  rights.ReadAppointments || rights.WriteTasks || rights.ReadTasks || rights.WriteNotes || 
                  rights.ReadNotes;
        }

        /// <summary>
        /// Turns GroupWise mail rules into InternalFilter items, one per supported action of each
        /// qualifying rule. It needs the GroupWiseFilters switch and a platform value of at least
        /// GroupWise80, and it reads the rules through the Account9 interface of the account.
        /// </summary>
        public void ExportAccountRules(UserStatistics statistics)
        {
            if (_configuration.GroupWiseFilters &&
                _configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80)
            {
                _logger.Debug("Exporting account rules/filters");
                // Declared outside the try so the final release covers every exit, including the
                // null check and a failed cast.
                Rules rules = null;
                Account9 account9 = null;
                try
                {
                    // The explicit cast throws when the account does not support Account9. The
                    // outer catch then records one 500 result under AccountFilters_ followed by
                    // the user id.
                    account9 = (Account9) _account;
                    rules = account9.Rules;
                    _logger.Debug("Obtained rules");
                    if (rules == null)
                    {
                        _logger.Warn("Rules is null");
                        return;
                    }

                    _logger.Debug("Processing {RulesCount} rules", rules.Count);

                    // Rules and their actions are both indexed from 1 through Count.
                    for (int ruleIndex = 1; ruleIndex < rules.Count + 1; ruleIndex++)
                    {
                        Rule rule = null;
                        RuleActions ruleActions = null;
                        try
                        {
                            // Errors while reading a rule or its actions have no catch at this
                            // level. They pass through the finally to the outer catch, which ends
                            // processing of all remaining rules.
                            rule = rules.Item(ruleIndex);
                            FilterType filterType = FilterType.None;
                            ruleActions = rule.Actions;
                            // A rule without an action collection is skipped; the finally below
                            // still releases the rule.
                            if (ruleActions == null)
                            {
                                _logger.Warn("RuleActions is null");
                                continue;
                            }

                            _logger.Debug("Processing {RulesCount} rules", rules.Count);
                            for (int actionIndex = 1; actionIndex < ruleActions.Count + 1; actionIndex++)
                            {
                                // One id per action, so a rule with two supported actions, such as
                                // Move and MarkRead, yields two filters with the same condition
                                // but different ExtraInfo.
                                string itemId = $"AccountFilter_{ruleIndex}_Action_{actionIndex}_{_userId}";
                                if (_migrationHistoryManager != null &&
                                    _migrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
                                {
                                    _logger.Debug("Item with id '{ItemId}' has already been migrated, skipping", itemId);
                                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId,
                                        MessageType.MailRule);
                                    continue;
                                }


                                RuleAction ruleAction = null;
                                Folder6 ruleFolder = null;
                                try
                                {
                                    ruleAction = ruleActions.Item(actionIndex);
                                    filterType = GetFilterType(ruleAction);
                                    _logger.Debug("FilterType: {FilterType}", filterType);

                                    string folderFullName = null;
                                    // Only delete, move, apply-to-folder and mark-read actions map
                                    // to a filter type. Any other action leaves the iteration
                                    // here, and the finally still releases it.
                                    if (filterType == FilterType.None)
                                        continue;

                                    if (filterType == FilterType.ApplyLabel)
                                    {
                                        bool foundShared = false;
                                        bool isCabinet = false;
                                        bool isMultiple = false;
                                        ruleFolder = (Folder6) ruleAction.Folder;
                                        // With ExplodeLabels on, only the folder's own name is
                                        // used as the label. Otherwise GroupWiseFolder.GetFullName
                                        // builds the name from the folder and the mailbox name.
                                        if (_configuration.ExplodeLabels)
                                        {
                                            folderFullName = ruleFolder.Name;
                                        }
                                        else
                                        {
                                            folderFullName = GroupWiseFolder.GetFullName(_configuration, ruleFolder,
                                                account9.MailBox.Name, ref foundShared, ref isMultiple,
                                                ref isCabinet);
                                        }

                                        _logger.Debug("Folder name: {FolderName}", folderFullName);
                                    }

                                    // Only enabled rules that act on received mail and fire on new
                                    // items become filters. Any other rule produces no filter and
                                    // no result record for its actions.
                                    if (rule.Enabled &&
                                        rule.Mail &&
                                        rule.Received &&
                                        rule.Event == RuleConstants.egwNewItem
                                        )
                                    {
                                        _logger.Debug("Rule will be processed after matching rule.Enabled && rule.Mail && rule.Received && rule.Event == RuleConstants.egwNewItem");
                                        var ruleFilter = rule.Filter;
                                        _logger.Debug("Parsing rule : {Filter}", ruleFilter);
                                        var sb = new StringBuilder();
                                        // (TO Contains "hello 2") AND ((BODY Contains "test") OR (NOT SUBJECT Contains "junk"))
                                        if (!string.IsNullOrEmpty(ruleFilter))
                                        {
                                            string previousOperator = null;
                                            // Splitting on both parentheses flattens any nesting:
                                            // (X) AND ((Y) OR (Z)) yields the trimmed pieces X,
                                            // AND, Y, OR, Z, so the grouping depth of the source
                                            // is not kept.
                                            foreach (var outerWord in ruleFilter.Split(new[] { '(', ')' },
                                                         StringSplitOptions.RemoveEmptyEntries))
                                            {
                                                var tmpStr = outerWord.Trim();
                                                // A bare AND or OR piece only sets the joiner for
                                                // the next condition group, stored padded with
                                                // spaces.
                                                if (tmpStr.Equals("AND"))
                                                {
                                                    previousOperator = " AND ";
                                                }
                                                else if (tmpStr.Equals("OR"))
                                                {
                                                    previousOperator = " OR ";
                                                }
                                                else
                                                {
                                                    // Doubled quote characters are collapsed into one
                                                    // before the piece is split into words.
                                                    tmpStr = tmpStr.Replace("\"\"", "\"");
                                                    var ruleWords = StringUtil.SplitQuoted(tmpStr, ' ');
                                                    // BuildRule appends to sb in place. Any joiner
                                                    // change it makes stays inside that call, so the
                                                    // value here is still the one set by the last AND or
                                                    // OR piece.
                                                    BuildRule(ref sb, previousOperator, ruleWords);
                                                }
                                            }

                                            // The whole condition is wrapped once more so it reads
                                            // as a single term. An empty result stays empty, and
                                            // then no filter is saved.
                                            if (sb.Length > 0)
                                            {
                                                sb.Insert(0, "(");
                                                sb.Append(")");
                                            }
                                        }
                                        // ReSharper disable once LocalizableElement
                                        _logger.Debug("Parsed Google rule: {Sb}", sb);


                                        // An empty string here means no condition word matched, so
                                        // this action saves nothing and records no result.
                                        var conditionValue = sb.ToString();
                                        if (conditionValue.Length > 0)
                                        {
                                            var filter = new InternalFilter(_configuration);
                                            filter.Id = itemId;
                                            filter.UserId = _userId;
                                            filter.Value = conditionValue;

                                            // ExtraInfo carries the action: a marker string for
                                            // archive and mark-read, or the label name for
                                            // ApplyLabel. A GroupWise delete action arrives here
                                            // as ArchiveIt.
                                            switch (filterType)
                                            {
                                                case FilterType.ArchiveIt:
                                                    filter.ExtraInfo = "shouldArchive";
                                                    break;
                                                case FilterType.MarkAsRead:
                                                    filter.ExtraInfo = "shouldMarkAsRead";
                                                    break;
                                                case FilterType.ApplyLabel:
                                                    filter.ExtraInfo = folderFullName;
                                                    break;
                                            }

                                            filter.Save();
                                            // The description shows at most 64 characters of the
                                            // condition; a 100-character condition shows its first
                                            // 64 followed by three dots.
                                            ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, 
                                                _userId,
                                                $"Account Filter: {(conditionValue.Length > 64 ? conditionValue.Substring(0, 64) + "..." : conditionValue)}",
                                                null, 200, null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in one action records a 500 result for that
                                    // action's id, and the loop continues with the next action.
                                    _logger.Warn(ex, "Error exporting account filter: " + ex.Message);
                                    ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, 
                                        _userId, "Account Filter", ex, 500, null);
                                }
                                finally
                                {
                                    ComObjectReleaseUtil.Release(ref ruleAction);
                                    ComObjectReleaseUtil.Release(ref ruleFolder);
                                }
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref ruleActions);
                            ComObjectReleaseUtil.Release(ref rule);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the per-action try, such as the cast, reading the
                    // rules, or reading one rule's actions, and records them once for the user.
                    _logger.Warn(ex, "Error exporting account filters: {ExMessage}", ex.Message);
                    ItemResult.SaveOtherExportResult(_configuration, statistics,
                        "AccountFilters_" + _userId, _userId, "Account Filter", ex, 500, null);
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref rules);
                }
            }
        }

        /// <summary>
        /// Maps action types: delete gives ArchiveIt, apply-to-folder and move give ApplyLabel,
        /// mark-read gives MarkAsRead, and every other type gives None.
        /// </summary>
        private static FilterType GetFilterType(RuleAction action)
        {
            switch (action.Type)
            {
                case (RuleActionConstants.egwRuleActionDelete):
                    return FilterType.ArchiveIt;
                case (RuleActionConstants.egwRuleActionApplyToFolder):
                case (RuleActionConstants.egwRuleActionMove):
                    return FilterType.ApplyLabel;
                case (RuleActionConstants.egwRuleActionMarkRead):
                    return FilterType.MarkAsRead;
            }

            return FilterType.None;
        }

        /// <summary>
        /// Reads the words in steps of four: field, operator, value, and the joiner to the next
        /// condition. TO, FROM or SUBJECT is written in lowercase followed by a colon, and MESSAGE
        /// gives the bare value. Any other first word, or an operator outside the listed ones, adds
        /// nothing for that step.
        /// </summary>
        private static bool BuildRule(ref StringBuilder sb, String previousOperator, List<string> ruleWords)
        {
            var count = 0;
            // The group starts after the operator that joins it to the earlier groups.
            var groupStart = sb.Length + (previousOperator != null ? $" {previousOperator} ".Length : 0);

            // Example with previousOperator null and the words SUBJECT, CONTAINS, junk, OR, FROM,
            // =, bob: the first step appends subject:(junk) and sets the joiner to OR, and the
            // second appends " OR from:(bob)". With two conditions the group becomes
            // (subject:(junk) OR from:(bob)).
            for (var j = 0; j < ruleWords.Count; j = j + 4)
            {
                var ruleSb = new StringBuilder();
                String field = String.Empty;
                bool includeField = false;
                bool emptyOperation = false;
                bool @operator = false;
                // The string cases are exact and case-sensitive, so a word like Contains or To in
                // other casing matches no case and adds nothing.
                switch (ruleWords[j])
                {
                    case "TO":
                    case "FROM":
                    case "SUBJECT":
                        includeField = true;
                        field = ruleWords[j].ToLower();
                        break;
                    case "MESSAGE":
                        includeField = true;
                        break;
                }

                // ReSharper disable StringLiteralTypo
                switch (ruleWords[j+1])
                {
                    // The negated operators also set emptyOperation, so they still produce output,
                    // but the output is wrapped below as -{...}.
                    case "DoesNotContain":
                    case "<>":
                        @operator = false;
                        emptyOperation = true; //For <> and DoesNotContain the <>- like operator is empty
                        break;
                    case "CONTAINS":
                    case "=":
                    case "MATCHES":
                        //These operators have the same search value, the difference is the user can add multiple
                        //contains operators. MATCHES is always the operator shown in the GroupWise UI
                        emptyOperation = true;
                        @operator = true;
                        break;
                }
                // ReSharper restore StringLiteralTypo

                if (includeField && emptyOperation)
                {
                    if (!string.IsNullOrEmpty(field))
                    {
                        ruleSb.Append(field);
                        ruleSb.Append(":");
                    }

                    ruleSb.Append("(");
                    // The value word is copied as it stands between parentheses; no escaping is
                    // applied to it.
                    ruleSb.Append(ruleWords[j + 2]);
                    ruleSb.Append(")");

                    // The negation wrap is applied before the joiner is prefixed, so a negated
                    // later condition reads " AND -{subject:(junk)}" and the joiner stays outside
                    // the braces.
                    if (@operator == false)
                    {
                        ruleSb.Insert(0, "-{");
                        ruleSb.Append("}");
                    }

                    // The joiner is padded here again, so one stored by the caller as " AND " ends
                    // up with two spaces on each side.
                    if (previousOperator != null)
                        ruleSb.Insert(0, $" {previousOperator} ");

                    // The fourth word becomes the joiner for the next condition of this group
                    // only; because previousOperator is a value parameter, the caller's copy is
                    // unchanged.
                    if (j + 3 < ruleWords.Count) //There are more words but they will place after an OR.
                        previousOperator = ruleWords[j + 3];
                    else
                        previousOperator = null;
                }

                if (ruleSb.Length > 0)
                {
                    count++;
                    sb.Append(ruleSb.ToString());
                }
            }

            // Multiple conditions of this piece are grouped in parentheses.
            if (count > 1)
            {
                // Example: sb already holds 10 characters and the joiner is " AND ", padded here
                // to 7 characters, so groupStart is 17 and the parenthesis lands just after the
                // joiner.
                sb.Insert(groupStart, "(");
                sb.Append(")");
            }

            // True when at least one condition was written.
            return count > 0;
        }
    }
}
