using System;
using System.Linq;
using System.Text;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core.Enums;
using NLog;

namespace mireza.Migration.Core
{
  public class GlobalLockManager : IGlobalLockManager
  {

    private static readonly Logger Logger = LogManager.GetLogger("GlobalLocks");
    private static readonly char[] InvalidFileSystemChars = { '-', '+', ',', ';', '#', '^', '\'', '{', '}', '[', ']' };
    public static readonly string ORIGIN_LOCK_ID = "OriginId";
    public static readonly string MIGRATING_USER = "MigratingUser";

    public GlobalLock AquireLock(InternalDocument document, string userEmail, MigrationPlatformExport platformExport,
      string providedLockId = null, bool forceDistributedLock = false)
    {
      var start = DateTime.Now;
      var idToLock = InternalLockId(document, platformExport, providedLockId);
      // The mutex name is hashed, so any characters in the lock id become a fixed-length name.
      var mutexName = $"{StringUtil.SHA1(idToLock)}";
      Logger.Trace("Looking for Mutex: {0}", mutexName);
      // Blocks until the named mutex is free, so work on the same item is serialized across
      // processes.
      var lockMutex = MutexLocker.GetAndWait(mutexName);
      Logger.Trace("Found Mutex: {0}", mutexName);

      try
      {
        return GetPlatformLock(document, userEmail, idToLock, lockMutex, start, forceDistributedLock);
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Unable to get lock, Mutex: {0}", mutexName);
        // On failure the mutex is released and disposed here, because no GlobalLock owns it yet.
        lockMutex.ReleaseMutex();
        lockMutex.Dispose();
        throw;
      }
    }

    private static string InternalLockId(InternalDocument document, MigrationPlatformExport platformExport, string providedLockId)
    {
      // Shortcuts lock on their target file, so a shortcut and its target share one lock.
      var background = document.IsShortcut ? document.TargetFileId : document.OriginalLocation;

      return platformExport == MigrationPlatformExport.FileSystem ? GetMetadataId(providedLockId ?? background) : GetLockTitle(providedLockId ?? background, platformExport);
    }

    /// <summary>
    /// Virtual so that a subclass can add a platform-specific lock; the base version just wraps the
    /// mutex.
    /// </summary>
    public virtual GlobalLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start, bool forceDistributedLock)
    {

      return new GlobalLock(lockTitle, mutex);
    }

    /// <summary>
    /// Create a lock title that is valid for the export/upload location.
    /// </summary>
    /// <param name="originLocation"></param>
    /// <param name="platformExport">Export platform</param>
    /// <returns>OriginId, which is the Microsoft-filesystem or Google-fileid that is hashed</returns>
    public static string GetLockTitle(string originLocation, MigrationPlatformExport platformExport)
    {
      var sb = new StringBuilder();

      foreach (var t in originLocation)
      {
        if (char.IsLetterOrDigit(t))
        {
          // This branch never runs, because '.' and ',' are not letters or digits.
          if (t == '.' || t == ',')
            sb.Append('_');
          else
          {
            sb.Append(t);
          }
        }
        else if (t == '\'')
        {
          // A single quote is doubled rather than replaced.
          sb.Append("''");
        }
        else if (platformExport == MigrationPlatformExport.Dropbox && t == '-')
        {
          sb.Append('-');
        }
        else if (platformExport == MigrationPlatformExport.FileSystem && InvalidFileSystemChars.Contains(t))
        {
          sb.Append(t);
        }
        else
        {
          // Any invalid character will be replaced with an underscore.
          sb.Append('_');
        }
      }
      var locktitle = sb.ToString();
      // If string too long replace with hash
      if (Encoding.UTF8.GetByteCount(locktitle) > 79)
      {
        locktitle = StringUtil.SHA1(locktitle);
      }
      return $"{locktitle}";
    }

    /// <summary>Get a default MetadataId if none is given.
    /// This is used to share metadata between different import executions that are working on the same object.
    /// </summary>
    /// <param name="originLocation">Origin identifier (file/object name or ID) to hash to create an id.</param>
    /// <returns>OriginId, which is the Microsoft-filesystem or Google-fileid that is hashed</returns>
    public static string GetMetadataId(string originLocation)
    {
      return StringUtil.SHA1(originLocation);
    }
  }
}
