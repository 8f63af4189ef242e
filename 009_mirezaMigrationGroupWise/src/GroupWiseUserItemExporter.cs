/*
 * Exports three per-account settings from a GroupWise account COM object: the default signature,
 * the delegate users with their folder rights, and mail rules turned into search-query filters.
 * Each public method is gated by its own configuration flag. Each item gets a stable id, and ids
 * found in migration history are recorded as already migrated instead of exported. Other items are
 * saved as an Internal* record with a 200 result, or recorded as a 500 result when an exception is
 * caught. COM objects obtained from the account are released in finally blocks, innermost first.
 * The three methods share only the constructor fields and the static logger, so they can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// One instance serves one account and user id; the export methods only read the three fields
    /// set here.
    /// </summary>
    internal class GroupWiseUserItemExporter
    {
        private Account8 _account;
        private string _userId;
        private mireza.Migration.Core.Configuration _configuration;

        public GroupWiseUserItemExporter(
            Core.Configuration configuration
            , Account8 account
            , string userId)
        {
            _configuration = configuration;
            _account = account;
            _userId = userId;
        }
        public void ExportUserSignature(Core.UserStatistics statistics)
        {
            if (_configuration.GroupWiseSignature)
            {
                _logger.Debug("Exporting user signature");
                // The id is fixed per user, so a user has at most one signature item and one
                // history entry for it.
                string id = "AccountSignature_" + _userId;
                if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
                {
                    _logger.Debug("Item with id '" + id + "' has already been migrated, skipping");
                    // The already-migrated result is recorded with MessageType.Signature; the
                    // delegate and filter paths below reuse the same type.
                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Signature, true, true);
                }
                else
                {
                    // Declared before the try so the finally block can release whichever COM
                    // objects were obtained, including after the early returns below.
                    Signatures signatures = null;
                    Signature defaultSignature = null;
                    try
                    {
                        string htmlSignature = string.Empty;
                        string plaintextSignature = string.Empty;
                        _logger.Debug(string.Format("Signature display flag is set to: {0}", _account.SignatureDisplayFlag));
                        // With the never-display flag the method saves no signature and records no
                        // result at all.
                        if (_account.SignatureDisplayFlag != SignatureAutoDisplayConstants.egwNeverDisplay)
                        {
                            signatures = _account.Signatures;

                            _logger.Debug("Obtained signature collection");
                            // A null collection or a null default returns without any result; the
                            // finally block still runs.
                            if (signatures == null)
                            {
                                _logger.Warn("Signature collection is null");
                                return;
                            }
                            defaultSignature = signatures.GetDefault();
                            _logger.Debug("Obtained default signature");
                            if (defaultSignature == null)
                            {
                                _logger.Warn("Default signature is null");
                                return;
                            }
                            _logger.Debug(string.Format("Signature Type: {0}", defaultSignature.Type));
                            if (defaultSignature.Type == SignatureTypeConstants.egwHTML)
                            {
                                _logger.Debug("Raw signature:\n" + Encoding.UTF8.GetString(defaultSignature.Body));
                                // The single replacement pair is handed to MimeUtils.GetMimeHtml
                                // together with the raw body bytes, which builds the HTML string
                                // from them.
                                List<KeyValuePair<string, string>> replacements = new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string, string>("=E2=80=9E", "=E2=80=90")
                                };
                                htmlSignature = MimeUtils.GetMimeHtml(defaultSignature.Body, replacements);
                            }
                            else if (defaultSignature.Type == SignatureTypeConstants.egwPlainText)
                            {
                                // Only the HTML form is measured against the 2000-character limit
                                // below; a plain text signature is not measured.
                                plaintextSignature = Encoding.UTF8.GetString(defaultSignature.Body);
                            }

                            _logger.Debug("Signature: " + htmlSignature);

                            // The throw lands in the catch below, which records a 500 result
                            // carrying this message, so a 2001-character HTML signature is never
                            // saved.
                            if (htmlSignature.Length > 2000)
                            {
                                throw new GroupWiseExporterException("Signatures longer than 2000 characters cannot be migrated");
                            }

                            // An HTML or plain text signature is saved; an empty signature is
                            // dropped without a result.
                            if (!string.IsNullOrEmpty(htmlSignature) || !string.IsNullOrEmpty(plaintextSignature))
                            {
                                // AutoAddSignature is the text form of a bool, "True" or "False".
                                // It is "True" only for the always-display flag, so any other
                                // display flag that is not never-display stores "False".
                                InternalSignature sig = new InternalSignature(_configuration)
                                {
                                    Id = id,
                                    UserId = _userId,
                                    Value = plaintextSignature,
                                    HtmlSignature = htmlSignature,
                                    AutoAddSignature = (_account.SignatureDisplayFlag == SignatureAutoDisplayConstants.egwAlwaysDisplay).ToString()
                                };
                                sig.Save();
                                ItemResult.SaveOtherExportResult(_configuration, statistics, id, _userId,
                                    "Account Signature", null, 200);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every exception, the length limit included, is logged and recorded as a
                        // 500 for the same id. Nothing is rethrown to the caller.
                        _logger.Warn(ex, "Error exporting signature: " + ex.Message);
                        ItemResult.SaveOtherExportResult(_configuration, statistics, id, _userId,
                            "Account Signature", ex, 500);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref signatures);
                        ComObjectReleaseUtil.Release(ref defaultSignature);
                    }
                }
            }
        }

        /// <summary>
        /// Exports the delegate user that has access to this account.
        /// </summary>
        /// <param name="statistics"></param>
        public void ExportAccountDelegates(Core.UserStatistics statistics)
        {
            // Runs only with the delegate flag set, and skips proxied accounts entirely, recording
            // no result for them.
            if (_configuration.GroupWiseDelegateUsers)
                {
                    _logger.Debug("Exporting account delegates");
                    _logger.Debug(string.Format("Proxied account: {0}", _account.Proxied));
                    // don't export Delegate permissions for proxies
                    if (!_account.Proxied)
                {
                    AccountRightsCollection rights = null;
                    try
                    {
                        bool resolvedUser = false;
                        rights = _account.AccountRights;
                         _logger.Debug("Got AccountRightsCollection");
                        if (rights == null)
                        {
                            _logger.Warn("AccountRightsCollection is null");
                            return;
                        }
                        _logger.Debug(string.Format("Iterating AccountRightsCollection with count of: {0}", rights.Count));
                        // The COM collection is indexed from 1, so i runs from 1 to Count. For
                        // example, a Count of 3 reads Item(1), Item(2) and Item(3).
                        for (int i = 1; i < rights.Count + 1; ++i)
                        {
                            string address = null;
                            // The id is built from the position in the collection, not the
                            // address. If the entries come back in a different order on a later
                            // run, different delegates match the history entries.
                            string id = string.Format("AccountDelegate_{0}_{1}", i, _userId);
                            if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
                            {
                                _logger.Debug("Item with id '" + id + "' has already been migrated, skipping");
                                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Signature, true, true);
                            }
                            else
                            {
                                try
                                {
                                    // The record is built before the rights are read, but it is
                                    // saved only when the delegate resolves.
                                    var permission = new InternalDelegateUser(_configuration)
                                    {
                                        Id = id,
                                        UserId = _userId
                                    };

                                    AccountRights accountRights = null;
                                    try
                                    {
                                        accountRights = rights.Item(i);

                                        // An entry with no address or with none of the eight
                                        // rights is skipped silently: nothing is saved and no
                                        // result is recorded.
                                        if (accountRights != null && accountRights.Address != null && HasAnyRights(accountRights))
                                        {
                                            _logger.Debug(string.Format("AccountRights ReadMailPhone: {0}", accountRights.ReadMailPhone));
                                            _logger.Debug(string.Format("AccountRights WriteMailPhone: {0}", accountRights.WriteMailPhone));
                                            _logger.Debug(string.Format("AccountRights ReadAppointments: {0}", accountRights.ReadAppointments));
                                            _logger.Debug(string.Format("AccountRights WriteAppointments: {0}", accountRights.WriteAppointments));
                                            _logger.Debug(string.Format("AccountRights ReadNotes: {0}", accountRights.ReadNotes));
                                            _logger.Debug(string.Format("AccountRights WriteNotes: {0}", accountRights.WriteNotes));
                                            _logger.Debug(string.Format("AccountRights ReadTasks: {0}", accountRights.ReadTasks));
                                            _logger.Debug(string.Format("AccountRights WriteTasks: {0}", accountRights.WriteTasks));
                                            _logger.Debug("AccountRights.EmailAddress : " + accountRights.Address.EmailAddress);
                                            // address is kept outside the inner try so the catch
                                            // below can name the delegate in its result once it is
                                            // known.
                                            address = accountRights.Address.EmailAddress;
                                            string importName = null;
                                            _logger.Debug("Attempting to resolve delegate to ImportName");
                                            // GetDelegate fills importName through the ref only on
                                            // success. When it returns false, nothing is saved
                                            // and, as with skipped entries, no result is recorded.
                                            resolvedUser = GroupWiseUserResolver.GetDelegate(_configuration, address, ref importName);
                                            if (resolvedUser)
                                            {
                                                _logger.Debug("Found ImportName: " + importName);
                                                permission.Value = importName;
                                                // Each folder level comes from its own read/write
                                                // pair. For example, ReadAppointments true with
                                                // WriteAppointments false gives Reviewer for the
                                                // calendar.
                                                permission.CalendarFolderPermissionLevel = GetPermissionLevel(accountRights.ReadAppointments, accountRights.WriteAppointments);
                                                permission.InboxFolderPermissionLevel = GetPermissionLevel(accountRights.ReadMailPhone, accountRights.WriteMailPhone);
                                                permission.TasksFolderPermissionLevel = GetPermissionLevel(accountRights.ReadTasks, accountRights.WriteTasks);
                                                permission.NotesFolderPermissionLevel = GetPermissionLevel(accountRights.ReadNotes, accountRights.WriteNotes);
                                                permission.Save();
                                                _logger.Debug(string.Format("InboxFolderPermissionLevel for '{0}' is '{1}'", importName, permission.InboxFolderPermissionLevel));
                                                ItemResult.SaveOtherExportResult(_configuration, statistics, id, _userId,
                                                    string.Format("Account Delegate: {0}", importName), null, 200);
                                            }
                                            
                                        }
                                    }
                                    finally
                                    {
                                        // Each entry's rights object is released before the catch
                                        // below records a failure or the loop moves on.
                                        ComObjectReleaseUtil.Release(ref accountRights);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure in one entry is recorded under that entry's id,
                                    // with the address when it was read, and the loop continues
                                    // with the next entry.
                                    _logger.Warn(ex, "Error exporting individual account delegate: " + ex.Message);
                                    ItemResult.SaveOtherExportResult(_configuration, statistics, id, _userId,
                                        address == null ? "Account Delegate: Unknown address" : string.Format("Account Delegate: {0}", address), ex, 500);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Only failures outside the per-entry handling, such as reading the
                        // collection or its Count, reach here. They are recorded under a group id
                        // rather than an entry id.
                        _logger.Warn(ex, "Error exporting account delegates: " + ex.Message);
                        ItemResult.SaveOtherExportResult(_configuration, statistics, "AccountDelegates_" + _userId, _userId,
                            "Account Delegates", ex, 500);
                    }
                    finally
                    {
                    ComObjectReleaseUtil.Release(ref rights);
                }
            }
                }
        }

        /// <summary>
        /// Write wins over read. (true,true) and (false,true) give Editor, (true,false) gives
        /// Reviewer, and (false,false) gives None.
        /// </summary>
        private static InternalDelegateUser.DelegateFolderPermissionLevel GetPermissionLevel(bool read, bool write)
        {
            if (write)
                return InternalDelegateUser.DelegateFolderPermissionLevel.Editor;
            return read ? InternalDelegateUser.DelegateFolderPermissionLevel.Reviewer : InternalDelegateUser.DelegateFolderPermissionLevel.None;
        }

        /// <summary>
        /// True when at least one of the four read/write pairs has either flag set.
        /// </summary>
        private static bool HasAnyRights(AccountRights rights)
        {
            return rights.WriteMailPhone || rights.ReadMailPhone || rights.WriteAppointments || rights.ReadAppointments
                   || rights.WriteTasks || rights.ReadTasks || rights.WriteNotes || rights.ReadNotes;
        }

        public void ExportAccountRules(Core.UserStatistics statistics)
        {
            // Both conditions must hold. The platform test is an ordering comparison on the
            // MigrationPlatform enum values.
            if (_configuration.GroupWiseFilters && _configuration.MigrationPlatform >= MigrationPlatform.Exchange2010)
            {
                _logger.Debug("Exporting account rules/filters");
                Rules rules = null;
                Account9 acct9 = null;
                try
                {
                    // The account must also implement Account9. Otherwise the cast throws, and the
                    // outer catch records a single 500 result under the AccountFilters_ id.
                    acct9 = (Account9)_account;
                    rules = acct9.Rules;
                    _logger.Debug("Obtained rules");
                    if (rules == null)
                    {
                        _logger.Warn("Rules is null");
                        return;
                    }
                    _logger.Debug(string.Format("Processing {0} rules", rules.Count));
                    // Rules are indexed from 1, like the other GroupWise collections here.
                    for (int i = 1; i < rules.Count + 1; ++i)
                    {
                        Rule rule = null;
                        RuleActions actions = null;
                        try
                        {
                            rule = rules.Item(i);
                            Core.FilterType filterType = Core.FilterType.Other;
                            actions = rule.Actions;
                            // A rule with no actions is skipped with a warning; the finally below
                            // still releases it.
                            if (actions == null)
                            {
                                _logger.Warn("RuleActions is null");
                                // Continue with the next source rule instead of returning out of the method.
                                continue;
                            }
                            _logger.Debug(string.Format("Processing {0} rules", rules.Count));

                            // One filter is made per rule action, and the id encodes both
                            // positions. For example, rule 2, action 1 for user u gives
                            // AccountFilter_2_Action_1_u.
                            for (int j = 1; j < actions.Count + 1; ++j)
                            {
                                string id = string.Format("AccountFilter_{0}_Action_{1}_{2}", i, j, _userId);
                                if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
                                {
                                    _logger.Debug("Item with id '" + id + "' has already been migrated, skipping");
                                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Signature, true, true);
                                }
                                else
                                {
                                    RuleAction action = null;
                                    Folder6 folder = null;
                                    try
                                    {
                                        action = actions.Item(j);
                                        filterType = GetFilterType(action);

                                        _logger.Debug(string.Format("FilterType: {0}", filterType));
                                        string folderName = null;
                                        // The continue skips this action without recording a
                                        // result. The finally still releases the action and
                                        // folder.
                                        if (filterType == Core.FilterType.Other)
                                        {
                                            continue;
                                        }
                                        else if (filterType == Core.FilterType.Move)
                                        {
                                            bool isExternal = false;
                                            bool isShared = false;
                                            bool isTemporary = false;

                                            // Move actions carry a folder that is cast to Folder6;
                                            // a failed cast is caught per action.
                                            folder = (Folder6)action.Folder;

                                            // With ExplodeLabels only the folder's own name is
                                            // kept. Otherwise GroupWiseFolder.GetFullName builds
                                            // the full name from the folder and the mailbox name.
                                            if (_configuration.ExplodeLabels )
                                            {
                                                // GroupWise does not support labels in the foldername
                                                folderName = folder.Name;
                                            }
                                            else
                                            {
                                                folderName = GroupWiseFolder.GetFullName(_configuration, folder, acct9.MailBox.Name, ref isExternal, ref isTemporary, ref isShared);
                                            }

                                            _logger.Debug("Folder name: " + folderName);
                                        }
                                        // transform rule(s) from GroupWise to Google
                                        StringBuilder sb = new StringBuilder();

                                        // Only enabled rules on new received mail are converted.
                                        // Any other rule saves nothing, records no result and
                                        // writes no history, so it is looked at again on every
                                        // run.
                                        if (rule.Enabled && rule.Mail && rule.Received && rule.Event == RuleConstants.egwNewItem)
                                        {
                                            _logger.Debug("Rule will be processed after matching rule.Enabled && rule.Mail && rule.Received && rule.Event == RuleConstants.egwNewItem");
                                            string filter = rule.Filter;
                                            _logger.Debug("Parsing rule : " + filter);
                                            StringBuilder sbOutput = new StringBuilder();
                                            if (!string.IsNullOrEmpty(filter))
                                            {
                                                string currentOperator = null;
                                                // strip parentheses
                                                string[] groups = filter.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                                                foreach (string grp in groups)
                                                {
                                                    string group = grp.Trim();
                                                    // A bare AND or OR group sets the operator for the
                                                    // groups that follow, and it stays set until another
                                                    // bare operator appears.
                                                    if (group.Equals("AND"))
                                                    {
                                                        currentOperator = " AND ";
                                                    }
                                                    else if (group.Equals("OR"))
                                                    {
                                                        currentOperator = " OR ";
                                                    }
                                                    else
                                                    {
                                                        // Doubled quotes are collapsed before
                                                        // StringUtil.SplitQuoted splits the group on spaces
                                                        // into words.
                                                        group = group.Replace("\"\"", "\"");
                                                        List<string> ruleWords = StringUtil.SplitQuoted(group, new char[] { ' ' });
                                                        // BuildRule appends this group's clauses to
                                                        // sbOutput, prefixed with the current operator when
                                                        // one is set.
                                                        BuildRule(ref sbOutput, currentOperator, ruleWords);
                                                    }
                                                }
                                                if (sbOutput.Length > 0)
                                                {
                                                    // The whole query is wrapped once more, for example
                                                    // (subject:(a) AND from:(b)).
                                                    sbOutput.Insert(0, "(");
                                                    sbOutput.Append(")");
                                                }
                                            }
                                            _logger.Debug(string.Format("Parsed Google rule: {0}", sbOutput));
                                            string query = sbOutput.ToString();
                                            // A rule whose groups yield no clauses gives an empty
                                            // query, and then nothing is saved or recorded.
                                            if (query.Length > 0)
                                            {

                                                InternalFilter filter1 = new InternalFilter(_configuration)
                                                {
                                                    Id = id,
                                                    UserId = _userId,
                                                    Value = query
                                                };
                                                // ExtraInfo carries what the filter does: a fixed
                                                // marker for archive or mark-as-read, or the folder
                                                // name for a move.
                                                switch (filterType)
                                                {
                                                    case Core.FilterType.Archive:
                                                        filter1.ExtraInfo = "shouldArchive";
                                                        break;
                                                    case Core.FilterType.MarkAsRead:
                                                        filter1.ExtraInfo = "shouldMarkAsRead";
                                                        break;
                                                    case Core.FilterType.Move:
                                                        filter1.ExtraInfo = folderName;
                                                        break;
                                                }
                                                filter1.Save();
                                                // The result text shows at most 64 characters of the
                                                // query. For example, a 100-character query shows
                                                // its first 64 characters followed by "...".
                                                ItemResult.SaveOtherExportResult(_configuration, statistics, id, _userId,
                                                string.Format("Account Filter: {0}", query.Length > 64 ? query.Substring(0, 64) + "..." : query), null, 200);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure in one action is recorded under that action's
                                        // id, and the loop continues with the next action.
                                        _logger.Warn(ex, "Error exporting account filter: " + ex.Message);
                                        ItemResult.SaveOtherExportResult(_configuration, statistics, id, _userId,
                                    "Account Filter", ex, 500);
                                    }
                                    finally
                                    {
                                        ComObjectReleaseUtil.Release(ref action);
                                        ComObjectReleaseUtil.Release(ref folder);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs for every rule, including after the continue for a rule without
                            // actions. Actions are released before the rule that owns them.
                            ComObjectReleaseUtil.Release(ref actions);
                            ComObjectReleaseUtil.Release(ref rule);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error exporting account filters: " + ex.Message);
                    ItemResult.SaveOtherExportResult(_configuration, statistics, "AccountFilters_" + _userId, _userId,
                                    "Account Filter", ex, 500);
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref rules);
                }
            }
        }
        /// <summary>
        /// A forward action has no mapping and is treated as other.
        /// </summary>
        private static Core.FilterType GetFilterType(RuleAction action)
        {
            // Move and move-to-shared both map to Move, and mark-read maps to MarkAsRead. Every
            // other type, forward included, comes back as Other, which the caller skips.
            switch ((RuleActionConstants)action.Type)
            {
                case RuleActionConstants.egwForward:
                    return Core.FilterType.Other;
                case RuleActionConstants.egwMove:
                case RuleActionConstants.egMoveToShared:
                    return Core.FilterType.Move;
                case RuleActionConstants.egwMarkRead:
                    return Core.FilterType.MarkAsRead;
                default:
                    return Core.FilterType.Other;
            }
        }

        /// <returns>True if the method successfully reconstructs the rule, else False</returns>
        private static bool BuildRule(ref StringBuilder sb, string previousOperator, List<string> ruleWords)
        {
            // Counts the clauses this call appends, which decides whether the group needs its own
            // parentheses.
            int count = 0;
            // The group starts after the operator that joins it to the earlier groups.
            int groupStart = sb.Length + (previousOperator != null ? string.Format(" {0} ", previousOperator).Length : 0);
            // Words are read four at a time: field, operator, value and the operator joining the
            // next clause. Since i+1 and i+2 are read unchecked, a group ending with one or two
            // words left throws, and the caller's per-action catch records it as a 500.
            for (int i = 0; i < ruleWords.Count; i += 4)
            {
                StringBuilder sbReconstructed = new StringBuilder();
                string searchField = string.Empty;

                bool hasValidField = false;
                bool equalityCheck = false;
                bool isInclusive = false;

                // TO, FROM and SUBJECT become a lower-case field prefix. MESSAGE is accepted
                // without a prefix, so the bare value is searched. Any other field drops the
                // clause.
                switch (ruleWords[i])
                {
                    case "TO":
                    case "FROM":
                    case "SUBJECT":
                        hasValidField = true;
                        // convert to lower case because Google Mail CP only accepts lower case
                        searchField = ruleWords[i].ToLower();
                        break;
                    case "MESSAGE":
                        hasValidField = true;
                        break;
                }
                // DoesNotContain and <> are negative matches. CONTAINS, = and MATCHES are
                // positive. Any other operator leaves isInclusive false and drops the clause.
                switch (ruleWords[i + 1])
                {
                    case "DoesNotContain":
                    case "<>":
                        isInclusive = true;
                        break;
                    case "CONTAINS":
                    case "=":
                    case "MATCHES":
                        equalityCheck = true;
                        isInclusive = true;
                        break;
                }
                if (hasValidField && isInclusive)
                {
                    if (!string.IsNullOrEmpty(searchField))
                    {
                        sbReconstructed.Append(searchField);
                        sbReconstructed.Append(":");
                    }
                    // The value is always wrapped in parentheses. For example, SUBJECT CONTAINS v
                    // gives subject:(v), and MESSAGE = v gives (v).
                    sbReconstructed.Append("(");
                    sbReconstructed.Append(ruleWords[i + 2]);
                    sbReconstructed.Append(")");
                    // Need to negate the search
                    if (!equalityCheck)
                    {
                        // Negative matches are wrapped as -{...}. For example, FROM <> v gives
                        // -{from:(v)}.
                        sbReconstructed.Insert(0, "-{");
                        sbReconstructed.Append("}");
                    }
                    if (previousOperator != null)
                        sbReconstructed.Insert(0, string.Format(" {0} ", previousOperator));
                    // A fourth word, such as AND, becomes the operator joining the next clause. A
                    // dropped clause leaves previousOperator unchanged, so the earlier operator
                    // joins the next kept clause.
                    if (i + 3 < ruleWords.Count)
                    {
                        previousOperator = ruleWords[i + 3];
                    }
                    else
                    {
                        previousOperator = null;
                    }
                }
                if (sbReconstructed.Length > 0)
                {
                    ++count;
                    sb.Append(sbReconstructed.ToString());
                }
            }
            // Two or more clauses are wrapped as one group, starting after the leading operator.
            // For example, "subject:(a) OR from:(b)" becomes "(subject:(a) OR from:(b))".
            if (count > 1)
            {
                sb.Insert(groupStart, "(");
                sb.Append(")");
            }
            // True when at least one clause was appended to sb.
            return count > 0;
        }
        
        static Logger _logger = LogManager.GetLogger("GroupWiseUserItemExporter");
    }
}
