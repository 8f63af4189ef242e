using System.Security.Cryptography;
using System.Collections.Generic;
using System;
using System.Text;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Centralise common operations for FailedItem
    /// </summary>
    public static class FailedItemHelper
    {
        #region Fields

        /// <summary>
        /// Upper bound on users loaded together for failed-item processing.
        /// </summary>
        public const long MAX_LOADING_USERS = 20L;

        /// <summary>
        /// Define the loading users treatment pause for failed items
        /// </summary>
        public const int LOADING_USER_FAILED_ITEMS_WAITING_TIME_MILLISECONDS = 500;

        /// <summary>
        /// Split the list of document failed items into chunks.
        /// </summary>
        /// <remarks>
        /// Process chunks for reduce memory consumption.
        /// </remarks>
        /// <see cref="System.OutOfMemoryException"/>
        public const int CHUNK_SIZE = 1000;

        /// <summary>Key of a failed document's id among a failed item's source ids (Box, Dropbox ...).</summary>
        public const string FailedDocument = "FailedDocument";

        private static readonly Logger logger = LogManager.GetLogger("FailedItemReloadHelper");

        private static readonly List<String> supportedFailedItemNames = new List<string>{
            "FailedItemDocument" ,
            "CmFailedItem" ,
            "FailedItemEmail" ,
            "FailedItemTeamsMigration"
        };

        #endregion Fields

        #region Methods

        /// <summary>
        /// The Redis key is the SHA1 of "domain_item_direction". For example, ("d", "42",
        /// direction) hashes "d_42_" followed by the enum name. Both strings must be non-empty.
        /// </summary>
        public static byte[] GetKey(string importDomain, string itemId, SyncDirection syncDirection)
        {
            mireza.Common.ThrowIf.Argument.IsEmpty(importDomain, nameof(importDomain));
            mireza.Common.ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));

            return StringUtil.SHA1Bytes(string.Join("_", importDomain, itemId, syncDirection));
        }

        /// <summary>
        /// Clear failed items in Redis
        /// </summary>
        /// <param name="db">current reddis client</param>
        /// <param name="retryExecuter">Retry Executer</param>
        /// <param name="syncDirection"></param>
        public static void ClearFailedItemsInRedis(string importDomain, string itemId, StackExchange.Redis.IDatabase db,
            IRetryExecuter retryExecuter, SyncDirection syncDirection)
        {
            mireza.Common.ThrowIf.Argument.IsEmpty(importDomain, nameof(importDomain));
            mireza.Common.ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));

            logger.Trace("Clear FailedItem '{0}' from Redis [{1}].", itemId, syncDirection);

            // Deletion goes through the retry executer. Deleting a key that is absent is a no-op
            // in Redis.
            retryExecuter.Execute(() => db.KeyDelete(GetKey(importDomain, itemId, syncDirection)), "KeyDelete");
        }

        public static string GetTotalSupportedFailedItemsCount()
        {
            StringBuilder sb = new StringBuilder("SELECT ");
            foreach (string itemName in supportedFailedItemNames)
            {
                sb.Append(" (select count(*) from " + itemName + ") + ");
            }
            // Strips the trailing " + " left by the loop. With two tables the result is "SELECT
            // (select count(*) from A) + (select count(*) from B) As 'TOTAL'".
            return sb.ToString().TrimEnd(' ', '+') + " As 'TOTAL' ";
        }

        public static string GetSupportedFailedItems()
        {
            StringBuilder sb = new StringBuilder("WITH src AS \n ( \n ");
            string selectClause;
            foreach (string itemName in supportedFailedItemNames)
            {
                sb.Append("  SELECT '" + itemName + "' AS Name, * FROM " + itemName + " Union All \n");
            }
            selectClause = sb.ToString().TrimEnd();
            // remove the trailing Union All
            if (selectClause.EndsWith("Union All", StringComparison.OrdinalIgnoreCase))
            {
                // Drops the final "Union All" so the CTE body ends on a complete SELECT.
                selectClause = selectClause.Substring(0, selectClause.Length - "Union All".Length);
            }

            return selectClause + "  \n ) SELECT * FROM src";
        }

        /// <summary>
        /// The count query in the platform database's dialect: SQL Server gets the query above,
        /// PostgreSQL the same with quoted table names and alias.
        /// </summary>
        public static string GetTotalSupportedFailedItemsCount(DatabaseProvider provider)
        {
            if (provider != DatabaseProvider.PostgreSql)
            {
                return GetTotalSupportedFailedItemsCount();
            }

            var sb = new StringBuilder("SELECT ");
            sb.Append(string.Join(" + ", supportedFailedItemNames.ConvertAll(itemName => "(select count(*) from \"" + itemName + "\")")));
            return sb.Append(" AS \"TOTAL\" ").ToString();
        }

        /// <summary>
        /// The union of the supported failed item tables in the platform database's dialect.
        /// </summary>
        public static string GetSupportedFailedItems(DatabaseProvider provider)
        {
            if (provider != DatabaseProvider.PostgreSql)
            {
                return GetSupportedFailedItems();
            }

            var selects = supportedFailedItemNames.ConvertAll(itemName => "  SELECT '" + itemName + "' AS \"Name\", * FROM \"" + itemName + "\"");
            return "WITH src AS \n ( \n " + string.Join(" Union All \n", selects) + "  \n ) SELECT * FROM src";
        }
        #endregion Methods
    }
}
