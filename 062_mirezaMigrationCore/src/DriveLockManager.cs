using System;
using System.Linq;
using System.Text;
using System.Threading;

using NLog;

namespace mireza.Migration.Core;

/// <summary>
/// Manages origin locks in a pair.
/// </summary>
public abstract class DriveLockManager
{
    private static readonly Logger _logger = LogManager.GetLogger(InfoTexts.CLASS_DRIVE_LOCK_MANAGER);
    private static readonly char[] _legalChars =
    [
        InfoTexts.SYS_SAL_DASH_CHAR,
        InfoTexts.SYS_SAL_PLUS_CHAR,
        InfoTexts.SYS_SAL_COMMA_CHAR,
        InfoTexts.SYS_SAL_SEMICOLON_CHAR,
        '#',
        InfoTexts.SYS_SAL_CIRCUMFLEX_ACCENT_CHAR,
        InfoTexts.SYS_SAL_APOSTROPHE_CHAR,
        InfoTexts.SYS_SAL_LEFT_CURLY_BRACKET_CHAR,
        InfoTexts.SYS_SAL_RIGHT_CURLY_BRACKET_CHAR,
        InfoTexts.SYS_SAL_LEFT_SQUARE_BRACKET_CHAR,
        InfoTexts.SYS_SAL_RIGHT_SQUARE_BRACKET_CHAR
    ];

    /// <summary>
    /// file metadata-key value for creating / retrieving locks by other means.
    /// </summary>
    public static readonly string ORIGIN_LOCK_ID = InfoTexts.DISPLAY_SAL_SSC_ORIGINID;
    /// <summary>
    /// Name of the migrating account's owner, stored in file lock exports.
    /// </summary>
    public static readonly string MIGRATING_USER = InfoTexts.SERVICE_FIELD_MIGRATING_USER;

    /// <summary>
    /// Aquires a lock for the Metadata, of given document -&gt; originLocation.
    /// The Thread will wait until lock is acquired.
    /// </summary>
    /// <param name="document">origin internal document entity</param>
    /// <param name="userEmail">Email of User, required to create user based file locks</param>
    /// <param name="platformExport">Migration Platform Type</param>
    /// <param name="providedLockId">if set, use this value as lock id</param>
    /// <param name="forceDistributedLock">create a distributed lock instead. Use if follow-up jobs access the origin</param>
    /// <returns>a DriveLock, to be release after workorder completion</returns>
    public DriveLock AquireLock(InternalDocument document, string userEmail, MigrationPlatformExport platformExport, string providedLockId = null, bool forceDistributedLock = false)
    {
        DateTime start = DateTime.Now;

        // if a document is a shortcut, take the target id
        string originPath = document.IsShortcut ? document.TargetFileId : document.OriginalLocation;
        // File system targets use the plain hash of the location, while other platforms use the
        // sanitized title. The provided lock id replaces the path for both kinds of target.
        string title = platformExport == MigrationPlatformExport.FileSystem
            ? GetMetadataId(providedLockId ?? originPath)
            : GetLockTitle(providedLockId ?? originPath, platformExport);

        // The title is hashed again so the mutex name has a fixed length and holds no characters
        // from the path, whatever the platform.
        string metadataId = string.Format(InfoTexts.SYS_LOCK_MUTEX, Common.StringUtil.SHA1(title));

        _logger.Trace(InfoTexts.SYS_LOCK_RESERVING, metadataId);
        // Blocks the calling thread until the named mutex is free; no timeout is applied here.
        Mutex metadataMutex = Common.MutexLocker.GetAndWait(metadataId);
        _logger.Trace(InfoTexts.SYS_LOCK_ACQUIRED, metadataId);

        try
        {
            // The platform lock takes ownership of the mutex and releases it in Dispose.
            DriveLock getPlatformLock = this.GetPlatformLock(document, userEmail, title, metadataMutex, start, forceDistributedLock);
            return getPlatformLock;
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, SolutionTexts.SYS_LOCK_ERROR, metadataId);
            // If the platform lock cannot be created, the mutex is released and disposed here so
            // that other workers are not blocked forever, then the exception is rethrown.
            metadataMutex.ReleaseMutex();
            metadataMutex.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Gets the Metadata Title for the Path.
    /// </summary>
    /// <param name="originLocation">origin location of drive element</param>
    ///<param name="platformExport">type of origin platform</param>
    /// <returns></returns>
    public static string GetLockTitle(string originLocation, MigrationPlatformExport platformExport)
    {
        StringBuilder titleBuilder = new();

        foreach (char c in originLocation)
        {
            if (char.IsLetterOrDigit(c))
            {
                // A letter or digit is never a period or comma, so this branch always appends the
                // character itself.
                if (c == InfoTexts.SYS_SAL_PERIOD_CHAR || c == InfoTexts.SYS_SAL_COMMA_CHAR)
                {
                    titleBuilder.Append(InfoTexts.SYS_SAL_UDRSCOR_CHAR);
                }
                else
                {
                    titleBuilder.Append(c);
                }
            }
            else if (c == InfoTexts.SYS_SAL_APOSTROPHE_CHAR)
            {
                // An apostrophe is replaced by a string, not a single character, so the title can
                // be longer than the location.
                titleBuilder.Append(InfoTexts.FIX_SAL_DDRSCOR_STRING);
            }
            else if (platformExport == MigrationPlatformExport.Dropbox && c == InfoTexts.SYS_SAL_DASH_CHAR)
            {
                titleBuilder.Append(c);
            }
            else if (platformExport == MigrationPlatformExport.FileSystem && _legalChars.Contains(c))
            {
                titleBuilder.Append(c);
            }
            else
            {
                // Every other character becomes an underscore, so distinct locations can map to
                // the same title. For example, "a/b" and "a b" both become "a_b".
                titleBuilder.Append(InfoTexts.SYS_SAL_UDRSCOR_CHAR);
            }
        }
        string fileLockTitle = titleBuilder.ToString();

        // The limit counts UTF-8 bytes, not characters: 40 characters outside ASCII that each take
        // two bytes give 80 bytes and get hashed. Hashing loses readability but keeps the title
        // unique per input.
        if (Encoding.UTF8.GetByteCount(fileLockTitle) > 79)
        {
            fileLockTitle = Common.StringUtil.SHA1(fileLockTitle);
        }

        return string.Format(InfoTexts.SYS_SAL_TITLE_PREFIX, fileLockTitle);
    }

    /// <summary>
    /// Gets the meta data identifier.
    /// </summary>
    /// <param name="originLocation">The origin location.</param>
    /// <returns></returns>
    public static string GetMetadataId(string originLocation) => Common.StringUtil.SHA1(originLocation);

    /// <summary>
    /// Acquires a lock for the file's metadata.
    /// Use the GetLockId to aquiring an existing lock.
    /// </summary>
    /// <param name="document">origin internal document entity</param>
    /// <param name="userEmail">Email of User, required to create user based file locks</param>
    /// <param name="lockTitle">Value derived from <see cref="GetLockTitle"/> or <see cref="GetMetadataId"/></param>
    /// <param name="mutex">aquired mutex, to be wrapped into a lock</param>
    /// <param name="start">time the acquiring started</param>
    /// <param name="forceDistributedLock">To force distribued Lock creations, set to to true</param>
    /// <returns>a drive lock, to be disposed after job completion</returns>
    public abstract DriveLock GetPlatformLock(InternalDocument document, string userEmail, string lockTitle, Mutex mutex, DateTime start,
        bool forceDistributedLock);
}
