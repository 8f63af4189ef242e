/*
 * Serializes work on one source item. AquireLock turns the item's location, or a supplied lock id,
 * into a title and hashes the title into a mutex name. It then waits for that mutex and hands it
 * to the subclass's GetPlatformLock, whose DriveLock releases it on Dispose. If GetPlatformLock
 * throws, the mutex is released here before the rethrow, so a caller holds the mutex exactly when
 * it holds a returned DriveLock.
 */
using mireza.Common;
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace mireza.Migration.Core
{
    public abstract class DriveLockManager
    {
        private static readonly Logger _logger = LogManager.GetLogger("DriveLockManager");

        private static char[] invalid = new char[] { '-', '+', ',', ';', '#', '^', '\'', '{', '}', '[', ']' };

        public static String ORIGIN_LOCK_ID = "OLJOriginalCloudDestinationPath";
        public static String MIGRATING_USER = "MigratingUser";

        // Abstract functions

        public abstract DriveLock GetPlatformLock(InternalDocument document, String userEmail, String lockTitle, Mutex mutex, DateTime start);

        // Public functions

        public DriveLock AquireLock(InternalDocument document, String userEmail, MigrationPlatformExport platformExport, String providedLockId = null)
        {
            DateTime start = DateTime.Now;
            // FileSystem exports use the SHA1 of the location and all others use GetLockTitle, so
            // GetLockTitle's FileSystem branch is never reached from here.
            String title = (platformExport == MigrationPlatformExport.FileSystem) ? GetMetadataId(providedLockId ?? document.OriginalLocation) : GetLockTitle(providedLockId ?? document.OriginalLocation, platformExport);

            // Hashing the title again gives a fixed-length mutex name; items with the same title
            // share one lock.
            String mutexId = $"MIGRATEGLOBALMUTEX{StringUtil.SHA1(title)}";
            _logger.Debug("Trying to get mutex lock on " + mutexId + "...");
            Mutex mutex = MutexLocker.GetAndWait(mutexId); // Only one thread can continue with same file or folder
            _logger.Debug("Mutex lock got on " + mutexId);

            try
            {
                return GetPlatformLock(document, userEmail, title, mutex, start);
            }
            catch (Exception ex) // This should not happen
            {
                _logger.Warn(ex, "Releasing global mutex due error " + mutexId);
                mutex.ReleaseMutex();
                mutex.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Keeps letters and digits, turns an apostrophe into two backslashes, keeps '-' for
        /// Dropbox and the characters in invalid for FileSystem, and writes '_' for everything
        /// else. A result over 79 UTF-8 bytes is replaced by its SHA1, and the whole is wrapped in
        /// '#'. For example, "a b.txt" gives "#a_b_txt#", and "a_b.txt" gives the same title, so
        /// both share a mutex.
        /// </summary>
        public static string GetLockTitle(String originLocation, MigrationPlatformExport platformExport)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in originLocation)
            {
                if (char.IsLetterOrDigit(c))
                {
                    if (c == '.' || c == ',')
                    {
                        sb.Append('_');
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                else if (c == '\'')
                {
                    sb.Append(@"\\");
                }
                else if (platformExport == MigrationPlatformExport.Dropbox && c == '-')
                {
                    sb.Append('-');
                }
                else if (platformExport == MigrationPlatformExport.FileSystem && invalid.Contains(c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('_');
                }
            }

            String result = sb.ToString();

            if (Encoding.UTF8.GetByteCount(result) > 79)
            {
                result = StringUtil.SHA1(result);
            }

            return $"#{result}#";
        }

        /// <summary>
        /// Nothing is substituted before hashing, so locations that GetLockTitle would merge get
        /// separate ids here.
        /// </summary>
        public static String GetMetadataId(String originLocation)
        {
            return StringUtil.SHA1(originLocation);
        }
    }
}
