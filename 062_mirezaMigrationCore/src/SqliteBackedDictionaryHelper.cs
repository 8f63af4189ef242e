/*
 * Disposes a SqliteBackedDictionary<Object> without letting failures escape. A null dictionary is
 * skipped, and an exception from Dispose is logged with the dictionary's name and then swallowed,
 * so cleanup code can continue.
 */
using System;
using NLog;

namespace mireza.Migration.Core
{
    public static class SqliteBackedDictionaryHelper
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(SqliteBackedDictionaryHelper));

        public static void DisposeSqliteBackedDictionary(SqliteBackedDictionary<Object> dictionary, string dictionaryName)
        {
            try
            {
                dictionary?.Dispose();
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Failed to dispose the sqlite backed dictionary named {0}. {1}.", dictionaryName, exception.Message);
            }
        }
    }
}
