/*
 * Turns the text output of a mailbox-permission script into delegate lists and copies the stored
 * item results for those delegates from one database to another. ParseScriptResult reads the
 * script output in pairs of lines, a type line and an address line, and puts each address into the
 * SendAs, SendOnBehalf or FullAccess list. SaveItemResultsToSqlServer then walks those three
 * lists. For each delegate it builds an item id with BuildItemId, loads the export and import
 * results for that id from the SQLite access and saves them through the other access.
 */
using mireza.Common;
using mireza.Migration.Core.InternalObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class MailDelegateHelper
    {
        /// <summary>
        /// Throws if email or scriptResult is empty. A script result with no matching type lines
        /// still returns a settings object, with its MailboxIdentity set and no delegates added.
        /// </summary>
        public static InternalMailDelegateSettings ParseScriptResult(Configuration configuration, string userId, string email, string scriptResult)
        {
            ThrowIf.Argument.IsEmpty(email, nameof(email));
            ThrowIf.Argument.IsEmpty(scriptResult, nameof(scriptResult));

            var results = new InternalMailDelegateSettings(configuration, userId);
            results.MailboxIdentity = email;

            // Splits only on Environment.NewLine and drops empty lines, so blank lines between
            // entries do not break the pairing of a type line with the line after it.
            var scriptLineSplit = scriptResult.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

            List<string> validPrefixType = new List<string> { MailDelegateType.SendAs, MailDelegateType.SendOnBehalf, MailDelegateType.FullAccess };
            string emailType;
            string emailAddress;

            for (int i = 0; i < scriptLineSplit.Count; i++)
            {
                // Only a line that contains the delegate-access marker starts a pair. Other lines
                // are read only as the address line that follows such a marker line.
                if (scriptLineSplit[i].Contains(MailDelegateAttributes.UserWithDelegateAccess))
                {
                    var selectedLine = scriptLineSplit[i];
                    // The value is whatever follows the first colon, trimmed. If the line has no
                    // colon, IndexOf returns -1 and Substring(0) keeps the whole line.
                    int index = selectedLine.IndexOf(":");
                    emailType = selectedLine.Substring(index + 1).Trim();

                    if (validPrefixType.Contains(emailType, StringComparer.OrdinalIgnoreCase) && i + 1 < scriptLineSplit.Count)
                    {
                        var selectedLineEmail = scriptLineSplit[i + 1];
                        int index2 = selectedLineEmail.IndexOf(":");
                        emailAddress = selectedLineEmail.Substring(index2 + 1).Trim();
                        switch (emailType)
                        {
                            case MailDelegateType.SendAs:
                                results.SendAsDelegates.Add(emailAddress);
                                break;
                            case MailDelegateType.SendOnBehalf:
                                results.SendOnBehalfDelegates.Add(emailAddress);
                                break;
                            case MailDelegateType.FullAccess:
                                results.FullAccessDelegates.Add(emailAddress);
                                break;
                        }
                    }
                }
            }

            return results;
        }

        public static string BuildItemId(string delegateType, string item)
        {
            return $"email_{delegateType}_{item}";
        }

        /// <summary>
        /// The four accesses and the two result objects are created once and reused for every
        /// delegate. Each Load therefore refills the same object before it is saved, and an empty
        /// settings object saves nothing.
        /// </summary>
        public static void SaveItemResultsToSqlServer(Configuration configuration, string userId, InternalMailDelegateSettings delegates)
        {
            var exportResults = new ItemResultExport(configuration, userId);
            var dbAccessExport = DbAccessFactory.Create(configuration, typeof(ItemResultExport), userId, true, false);
            var dbAccessExportSqlite = DbAccessFactory.Create(configuration, typeof(ItemResultExport), userId, true, true);

            var importResults = new ItemResultImport(configuration, userId);
            var dbAccessImport = DbAccessFactory.Create(configuration, typeof(ItemResultImport), userId, true, false);
            var dbAccessImportSqlite = DbAccessFactory.Create(configuration, typeof(ItemResultImport), userId, true, true);

            foreach (var item in delegates.SendAsDelegates)
            {
                var itemId = BuildItemId(MailDelegateType.SendAs, item);

                LoadAndSaveExportResults(itemId, exportResults, dbAccessExport, dbAccessExportSqlite);
                LoadAndSaveImportResults(itemId, importResults, dbAccessImport, dbAccessImportSqlite);
            }

            foreach (var item in delegates.SendOnBehalfDelegates)
            {
                var itemId = BuildItemId(MailDelegateType.SendOnBehalf, item);

                LoadAndSaveExportResults(itemId, exportResults, dbAccessExport, dbAccessExportSqlite);
                LoadAndSaveImportResults(itemId, importResults, dbAccessImport, dbAccessImportSqlite);
            }

            foreach (var item in delegates.FullAccessDelegates)
            {
                var itemId = BuildItemId(MailDelegateType.FullAccess, item);

                LoadAndSaveExportResults(itemId, exportResults, dbAccessExport, dbAccessExportSqlite);
                LoadAndSaveImportResults(itemId, importResults, dbAccessImport, dbAccessImportSqlite);
            }
        }

        /// <summary>
        /// Load must run before Save, because the object being saved carries whatever the SQLite
        /// load put into it for this itemId.
        /// </summary>
        private static void LoadAndSaveExportResults(string itemId, ItemResultExport exportResults, IDbAccess dbAccessExport, IDbAccess dbAccessExportSqlite)
        {
            dbAccessExportSqlite.Load(exportResults, itemId);
            dbAccessExport.Save(exportResults);
        }

        private static void LoadAndSaveImportResults(string itemId, ItemResultImport importResults, IDbAccess dbAccessImport, IDbAccess dbAccessImportSqlite)
        {
            dbAccessImportSqlite.Load(importResults, itemId);
            dbAccessImport.Save(importResults);
        }
    }
}
