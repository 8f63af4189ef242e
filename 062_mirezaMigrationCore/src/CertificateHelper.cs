/*
 * Builds X509 certificates from bytes held in a SQLite-backed store under the global object user
 * id, keyed by file path, or else from the file on disk. Overloads taking a configuration try the
 * store first and fall back to the path, throwing FileNotFoundException when the file is absent. A
 * store hit also deletes the file at that path. Byte-array overloads skip both.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core;

public static class CertificateHelper
{
    public const string NOT_A_SECRET = "notasecret";
    public const string FILE_DATA = "filedata";
    private static readonly Logger _logger = LogManager.GetLogger(nameof(CertificateHelper));

    public static X509Certificate2 X509Certificate2(Configuration config, string filePath, string password = null)
    {
        if (config != null)
        {
            var fileData = GetFileData(config, filePath);
            if (fileData != null)
            {
                return new X509Certificate2(fileData, password);
            }
        }

        // Reached when config is null or the store has no entry for this path.
        if (!SafeFileUtils.Exists(filePath))
        {
            throw new FileNotFoundException("Certificate file not found: " + filePath);
        }
        return new X509Certificate2(filePath, password);
    }

    public static X509Certificate2 X509Certificate2(Configuration config, string filePath, string password,
        X509KeyStorageFlags flags)
    {
        if (config != null)
        {
            var fileData = GetFileData(config, filePath);
            if (fileData != null)
            {
                return new X509Certificate2(fileData, password, flags);
            }
        }

        if (!SafeFileUtils.Exists(filePath))
        {
            throw new FileNotFoundException("Certificate file not found: " + filePath);
        }
        return new X509Certificate2(filePath, password, flags);
    }

    public static X509Certificate2 X509Certificate2(Configuration config, string filePath, SecureString password,
        X509KeyStorageFlags flags)
    {
        if (config != null)
        {
            var fileData = GetFileData(config, filePath);
            if (fileData != null)
            {
                return new X509Certificate2(fileData, password, flags);
            }
        }

        if (!SafeFileUtils.Exists(filePath))
        {
            throw new FileNotFoundException("Certificate file not found: " + filePath);
        }
        return new X509Certificate2(filePath, password, flags);
    }

    public static byte[] GetFileData(Configuration configuration, string filePath)
    {
        byte[] fileData = null;
        // Suppresses any ambient transaction so the store read does not enlist in it.
        using (var noEnlist = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress, System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
        {

            var fileRecords = new GenericSqliteBackedDictionary<InternalBinaryFileData, List<byte>>(configuration,
                InternalGlobalSettings.GlobalObjectUserId, false);
            if (fileRecords.TryGetValue(filePath, out var bytes))
            {
                // When stored bytes exist, the file at filePath is removed and the stored bytes
                // are returned instead; otherwise null is returned and the file is left alone.
                SafeFileUtils.RemoveFileSafe(filePath);
                fileData = bytes.ToArray();
            }
            noEnlist.Complete();
        }

        return fileData;
    }

    /// <summary>
    /// No configuration is involved, so neither the store nor the disk is consulted.
    /// </summary>
    public static X509Certificate2 X509Certificate2(byte[] bytes, string password,
        X509KeyStorageFlags flags)
    {
        return new X509Certificate2(bytes, password, flags);
    }

    public static X509Certificate2 X509Certificate2(byte[] bytes, SecureString password,
        X509KeyStorageFlags flags)
    {
        return new X509Certificate2(bytes, password, flags);
    }
}
