/*
 * Validates an uploaded file in GetFileStatus by first working out which upload type its extension
 * belongs to and which type the caller's list of accepted extensions names, and rejecting the file
 * when these differ. It then checks that the file's size is in range and, depending on whether its
 * first 8000 bytes contain a zero byte, runs a text check or a binary check for that type. The
 * result of each check goes through BoolConditionAndOutputString, which turns the extension list
 * in the out string into a failure message. Verify separately runs an external openssl binary and
 * reads its printed byte count and percentage. VaultSemaphorePostgreSqlHelper clears rows from the
 * vault_semaphore table and logs any database errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using File = System.IO.File;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google.Vault;
using Dapper;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain.Utils
{
    public class UploadedFileChecker : IUploadedFileChecker
    {
        /// <summary>
        /// Verify uses these patterns: the first captures the run of digits before " bytes", and
        /// the second captures one to three digits before "%".
        /// </summary>
        private readonly Regex progressRegexBytes = new Regex(@"(\d+) bytes", RegexOptions.Compiled);
        private readonly Regex progressRegexPercent = new Regex(@"(\d{1,3})%", RegexOptions.Compiled);

        #region Private Members

        private static readonly Logger logger = LogManager.GetLogger("UploadedFileChecker");

        /// <summary>
        /// The lists are compared with the lowercased extension of the file name. The same ".key"
        /// entry appears in both the Azure and the Google storage key lists.
        /// </summary>
        private static readonly List<string> AcceptedCsvExtensions = new List<string> { ".csv" };
        private static readonly List<string> AcceptedConfigExtensions = new List<string> { ".plist"};
        private static readonly List<string> Acceptedp12KeyExtensions = new List<string> { ".p12" };
        private static readonly List<string> AcceptedJsonKeyExtensions = new List<string> { ".json" };
        private static readonly List<string> AcceptedCertificateExtensions = new List<string> { ".pfx" };
        private static readonly List<string> AcceptedImageExtensions = new List<string> {".png", ".gif", ".jpg", ".jpeg"};
        private static readonly List<string> AcceptedAzureStorageKeyExtensions = new List<string> { ".key" };
        private static readonly List<string> AcceptedGoogleStorageKeyExtensions = new List<string> {".key"};
        private static readonly List<string> AcceptedLotusIdsExtensions = new List<string> {".id"};

        /// <summary>
        /// GetFileStatus searches this map twice: once to find the type that owns the file's own
        /// extension, and once to find the type named by the caller's accepted entries.
        /// </summary>
        private static readonly Dictionary<UploadedFileType, List<string>> types = 
            new Dictionary<UploadedFileType, List<string>>
            {
                {UploadedFileType.Config, AcceptedConfigExtensions},
                {UploadedFileType.p12Key, Acceptedp12KeyExtensions},
                {UploadedFileType.jsonKey, AcceptedJsonKeyExtensions},
                {UploadedFileType.Csv, AcceptedCsvExtensions},
                {UploadedFileType.Pfx, AcceptedCertificateExtensions},
                {UploadedFileType.Image, AcceptedImageExtensions},
                {UploadedFileType.GoogleStorageKey, AcceptedGoogleStorageKeyExtensions},
                {UploadedFileType.AzureStorageKey, AcceptedAzureStorageKeyExtensions},
                {UploadedFileType.LotusIds, AcceptedLotusIdsExtensions}
            };

        #endregion

        /// <summary>
        /// Returns true only when the file's extension, its accepted type, its size and its content
        /// all agree. On failure, extensions holds a message that lists the allowed extensions.
        /// Empty arguments, or an accepted list that names no known extension, throw instead of
        /// returning false.
        /// </summary>
        public bool GetFileStatus(string path, string fileName, string acceptedTypes, string platform,
            out string extensions)
        {
            extensions = string.Empty;

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("File's path is empty!");
            }
            
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File's name is empty!");
            }

            if (string.IsNullOrEmpty(acceptedTypes))
            {
                throw new ArgumentException("List of accepted types is empty!");
            }

            // Every ".enc" is removed before the extension is taken, so "Report.CSV.enc" becomes
            // "Report.CSV" and realExt is ".csv".
            string realExt = Path.GetExtension(fileName.Replace(".enc", string.Empty)).ToLower();

            // Entries are compared exactly with the list values, without trimming or lowercasing,
            // so ".csv,.png" works but an entry of " .png" with a leading space matches nothing.
            var checkedTypes = acceptedTypes.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries);
            
            // When no list contains the extension, FirstOrDefault returns a default pair, and
            // correctType is then the enum's default value.
            var correctType = types.FirstOrDefault(x => x.Value.Contains(realExt)).Key;
            
            var resultType = UploadedFileType.Unknown;

            // The first entry that belongs to some known type decides resultType, and any later
            // entries are ignored. For example, ".txt,.png,.csv" resolves to Image.
            foreach (var checkedType in checkedTypes)
            {
                resultType = types.FirstOrDefault(x => x.Value.Contains(checkedType)).Key;

                if (resultType != UploadedFileType.Unknown)
                    break;
            }

            if (resultType == UploadedFileType.Unknown)
            {
                throw new ArgumentOutOfRangeException("No such file type!");
            }
            
            // For resultType Image this yields ".png,.gif,.jpg,.jpeg". Every failure message below
            // is built from this string.
            extensions = string.Join(",", types[resultType]) ?? string.Empty;
            
            // Passing null as the second flag selects the "disallowed file extension" message. For
            // example, uploading "a.csv" with accepted ".png" returns false, and extensions
            // becomes "Failed: disallowed file extension, only .png,.gif,.jpg,.jpeg allowed.".
            if (resultType != correctType)
            {
                return BoolConditionAndOutputString(false, null, ref extensions);
            }

            var file = new FileInfo(path);

            // The file must be between 8 and 62914560 bytes (60 × 1024 × 1024), inclusive. Files
            // outside that range fail with the type-mismatch message.
            if (file.Length > 62914560 || file.Length < 8)
            {
                return BoolConditionAndOutputString(false, false, ref extensions);
            }
            
            using (var fs = File.OpenRead(path))
            {
                // Any zero byte in the first 8000 bytes marks the file as binary. Text types are
                // checked only in the non-binary branch, and certificate, image and .id types only
                // in the binary branch.
                var binCheckBuffer = new byte[8000];
               
                var bytesRead = fs.Read(binCheckBuffer, 0, 8000);
                // The stream is rewound after sniffing so that the StreamReader below reads the
                // first line from the start of the file.
                fs.Seek(0, SeekOrigin.Begin);
                
                var isBinary = IsQuickBinary(binCheckBuffer, bytesRead);
               
                if (isBinary != true)
                {
                    using (var sr = new StreamReader(fs))
                    {
                        var firstLine = sr.ReadLine();

                        // Types that have no case here, such as an image that contains no zero
                        // byte, leave the switch and reach the final return, which reports a type
                        // mismatch.
                        switch (correctType)
                        {
                            case UploadedFileType.Csv:
                            {
                                var csvVerified = BoolConditionAndOutputString(AcceptedCsvExtensions.Contains(realExt),
                                    !string.IsNullOrEmpty(firstLine) && firstLine.Contains(','), ref extensions);

                                return csvVerified;
                            }
                            case UploadedFileType.Config:
                            {
                                var csvVerified = BoolConditionAndOutputString(AcceptedConfigExtensions.Contains(realExt),
                                    !string.IsNullOrEmpty(firstLine) && firstLine.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase), ref extensions);

                                return csvVerified;
                            }
                            // Azure and Google keys both use ".key", and the dictionary lookup
                            // returns the first type listed for it. So for a .key file correctType
                            // is GoogleStorageKey, and that case accepts a key of either the
                            // Google or the Azure length.
                            case UploadedFileType.AzureStorageKey:
                            {
                                var csvVerified = BoolConditionAndOutputString(AcceptedAzureStorageKeyExtensions.Contains(realExt),
                                    CheckIfKeyAndDecrypt(path, UploadedFileType.AzureStorageKey),
                                    ref extensions);

                                return csvVerified;
                            }
                            case UploadedFileType.GoogleStorageKey:
                            {
                                var csvVerified = BoolConditionAndOutputString(AcceptedGoogleStorageKeyExtensions.Contains(realExt),
                                    CheckIfKeyAndDecrypt(path, UploadedFileType.GoogleStorageKey) ||
                                    CheckIfKeyAndDecrypt(path, UploadedFileType.AzureStorageKey),
                                    ref extensions);

                                return csvVerified;
                            }
                            case UploadedFileType.jsonKey:
                            {
                                var textFromFile = File.ReadAllText(path).Trim();

                                // The platform name is compared case-insensitively with the Box
                                // export value. A match switches from the service-account field
                                // check to the app-account structure check.
                                if (MigrationPlatformExport.Box.ToString().Equals(platform, StringComparison.OrdinalIgnoreCase))
                                {
                                    var status = BoolConditionAndOutputString(AcceptedJsonKeyExtensions.Contains(realExt),
                                        CheckBoxJwtConfigContent(textFromFile, UploadedFileType.BoxJWTConfig),
                                        ref extensions);

                                    return status;
                                }

                                var jsonKeyStatus = BoolConditionAndOutputString(AcceptedJsonKeyExtensions.Contains(realExt),
                                    CheckJsonKeyContent(textFromFile, UploadedFileType.json),
                                    ref extensions);

                                return jsonKeyStatus;
                            }
                        }
                    }
                }
                else
                {
                    // A binary file whose type is CSV, Config, JSON or a storage key falls out of
                    // this switch and fails at the final return.
                    switch (correctType)
                    {
                        case UploadedFileType.p12Key:
                        {
                            return BoolConditionAndOutputString(Acceptedp12KeyExtensions.Contains(realExt), CheckIfDecryptsAndIsValidCertificate(path),
                                ref extensions);
                        }
                        case UploadedFileType.Pfx:
                        {
                            return BoolConditionAndOutputString(AcceptedCertificateExtensions.Contains(realExt),
                                CheckIfValidCertificate(path), ref extensions);
                        }
                        case UploadedFileType.Image:
                        {
                            return BoolConditionAndOutputString(AcceptedImageExtensions.Contains(realExt),
                                CheckIfValidImage(path), ref extensions);
                        }
                        case UploadedFileType.LotusIds:
                        {
                            // For .id files the extension alone decides the result, and the out
                            // string keeps the plain extension list.
                            return AcceptedLotusIdsExtensions.Contains(realExt);
                        }
                    }
                }
            }

            // This is reached when the detected content kind has no check for the type. Both flags
            // are false, so extensions becomes "Failed: file type does not match extension. "
            // followed by the list.
            return BoolConditionAndOutputString(false, false, ref extensions);
        }

        /// <summary>
        /// Returns true only when both flags are present and true. The content flag takes priority
        /// for the message: (true,false) and (false,false) both produce the mismatch text,
        /// (false,null) produces the disallowed-extension text, and (true,true) leaves outStr
        /// unchanged.
        /// </summary>
        private static bool BoolConditionAndOutputString(bool? finalBool, bool? extensionTypeMatches, ref string outStr)
        {
            if (extensionTypeMatches.HasValue && !extensionTypeMatches.Value)
            {
                outStr = "Failed: file type does not match extension. " + outStr;
            }
            else if (finalBool.HasValue && !finalBool.Value)
            {
                outStr = "Failed: disallowed file extension, only " + outStr + " allowed.";
            }

            return finalBool.HasValue && finalBool.Value && extensionTypeMatches.HasValue && extensionTypeMatches.Value;
        }

        /// <summary>
        /// Reads up to eight leading bytes and accepts the file if they start with one of three
        /// fixed signatures of 3, 8 or 4 bytes. A file that is too short for a signature, or that
        /// cannot be read, returns false.
        /// </summary>
        private static bool CheckIfValidImage(string filePath)
        {
            try
            {
                using (var fs = File.OpenRead(filePath))
                {
                    var magicBytes = new byte[8];
                    
                    var readCount = fs.Read(magicBytes, 0, magicBytes.Length);
                    
                    if (readCount >= 3 && magicBytes[0] == 0xFF && magicBytes[1] == 0xD8 && magicBytes[2] == 0xFF)
                        return true;
                    
                    if (readCount >= 8 && magicBytes[0] == 0x89 && magicBytes[1] == 0x50 && magicBytes[2] == 0x4E && 
                        magicBytes[3] == 0x47 && magicBytes[4] == 0x0D && magicBytes[5] == 0x0A && magicBytes[6] == 0x1A && magicBytes[7] == 0x0A)
                        return true;
                    
                    if (readCount >= 4 && magicBytes[0] == 0x47 && magicBytes[1] == 0x49 && magicBytes[2] == 0x46 && magicBytes[3] == 0x38)
                        return true;
                }
            }
            catch { return false; }
            return false;
        }
        
        /// <summary>
        /// Only the first read bytes are examined. An empty read returns false, so a file that
        /// yields no bytes counts as text.
        /// </summary>
        private static bool IsQuickBinary(byte[] buffer, int read)
        {
            for (var i = 0; i < read; i++)
                if (buffer[i] == 0) return true;

            return false;
        }

        /// <summary>
        /// First tries to load the file through CertificateHelper with an empty password and the
        /// exportable, persisted, machine-key storage flags.
        /// </summary>
        private static bool CheckIfValidCertificate(string path)
        {
            try
            {
                if (CertificateHelper.X509Certificate2(null, path, string.Empty,
                        X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet) != null)
                {
                    return true;
                }
            }
            catch (CryptographicException)
            {
                // When loading throws CryptographicException, the file is still accepted if its
                // bytes parse as a PKCS#12 structure. Other exception types are not caught here
                // and reach the caller of GetFileStatus.
                return CheckIfDecryptsAndIsValidCertificate(path);
            }

            return false;
        }
        
        /// <summary>
        /// Catches only the four listed exception types and returns false for them. Any other
        /// exception raised while reading or parsing propagates.
        /// </summary>
        private static bool CheckIfDecryptsAndIsValidCertificate(string path)
        {
            try
            {
                var bytes = File.ReadAllBytes(path);

                // This only checks that the bytes parse as PKCS#12 (the PFX structure) and does not
                // decrypt them; trailing bytes are allowed.
                Org.BouncyCastle.Asn1.Pkcs.Pfx.GetInstance(new Org.BouncyCastle.Asn1.Asn1InputStream(bytes).ReadObject());

                return true;
            }
            catch (Exception e) when (e is CryptographicException || e is IOException || e is ArgumentException || e is InvalidCastException)
            {
                return false;
            }
        }

        private static bool CheckIfKeyAndDecrypt(string path, UploadedFileType type)
        {
            try
            {
                // The trimmed text must be valid Base64. Invalid text makes FromBase64String
                // throw, and the catch below returns false.
                var he = Convert.FromBase64String(File.ReadAllText(path).Trim());

                if (type == UploadedFileType.AzureStorageKey)
                {
                    // For example, a 44-character Base64 string with one padding character decodes
                    // to 32 bytes and passes. A key that decodes to 20 bytes fails.
                    if (he.Length != 16 && he.Length != 24 && he.Length != 32 && he.Length != 48 && he.Length != 64)
                        return false;

                    return true;
                }

                if (type == UploadedFileType.GoogleStorageKey)
                {
                    // Only exactly 32 decoded bytes pass. Every such key also passes the Azure
                    // length check, so in GetFileStatus both checks accept it.
                    if (he.Length != 32)
                        return false;

                    return true;
                }
            }
            catch
            {
                return false;
            }
            
            // This is reached when type is neither of the two storage key types.
            return false;
        }

        /// <summary>
        /// Requires a JSON object that contains all ten listed fields. Text that is not an object,
        /// or that fails to parse, throws and returns false.
        /// </summary>
        private static bool CheckJsonKeyContent(string text, UploadedFileType type)
        {
            try
            {
                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                // Empty text is checked before parsing, and anything that check throws is caught
                // below as a failure.
                ThrowIf.Argument.IsEmpty(text, "Json key content");
                
                var json = JsonSerializer.Deserialize<JsonElement>(text, jsonOptions);

                string[] checkedParams =
                    {"type", "private_key_id", "project_id", "private_key", "client_email", "client_id", "auth_uri", "token_uri", "auth_provider_x509_cert_url", "client_x509_cert_url"};
                
                foreach (var checkedParam in checkedParams)
                {
                    if (json.TryGetProperty(checkedParam, out var param))
                    {
                        // ToString returns an empty string for a JSON null or an empty string, so
                        // those fail. Numbers and objects pass because ToString returns their raw
                        // text.
                        if (string.IsNullOrEmpty(param.ToString()))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Requires a root "app-account" object that contains non-empty private_key_id,
        /// client_email and userinfo, and a userinfo object that contains non-empty
        /// client_email_verified, created_at and etag.
        /// </summary>
        private static bool CheckBoxJwtConfigContent(string text, UploadedFileType type)
        {
            try
            {
                string[] checkedParams =
                    { "private_key_id", "client_email", "userinfo" };
                
                string[] secondCheckedParams =
                    { "client_email_verified", "created_at", "etag" };

                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                var json = JsonSerializer.Deserialize<JsonElement>(text, jsonOptions);
                
                // A root that is not an object makes TryGetProperty throw, and the catch returns
                // false.
                if (!json.TryGetProperty("app-account", out var password))
                {
                    return false;
                }
                
                foreach (var checkedParam in checkedParams)
                {
                    if (password.TryGetProperty(checkedParam, out var param))
                    {
                        if (string.IsNullOrEmpty(param.ToString()))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // The first loop has already required userinfo, so this lookup only retrieves it
                // for the second set of checks.
                if (!password.TryGetProperty("userinfo", out var userInfo))
                {
                    return false;
                }

                foreach (var checkedParam in secondCheckedParams)
                {
                    if (userInfo.TryGetProperty(checkedParam, out var param))
                    {
                        if (string.IsNullOrEmpty(param.ToString()))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when no openssl binary is found. Otherwise it returns true only when
        /// openssl's output reports exactly 1 byte and 0%, and false on any exception.
        /// </summary>
        public bool Verify(string filePath)
        {
            // The ".out" file that is written next to filePath has filePath itself as its text.
            var outPath = filePath + ".out";

            CreateFile(outPath, filePath);
            
            var isOssl = false;
            var procInfo = new ProcessStartInfo();
            // The path has no leading separator, so it is resolved against the process's current
            // directory, for example "opt/openssl_dir/bin/openssl".
            var srcPath = string.Format(@"opt{0}openssl_dir{0}bin{0}openssl", Path.DirectorySeparatorChar);
            
            if (!SafeFileUtils.Exists(srcPath))
            {
                SafeFileUtils.RemoveFileSafe(new []{ outPath });
                return true;
            }
            
            procInfo.FileName = srcPath;
            // The key path is wrapped in double quotes, and any quote inside it is escaped with a
            // backslash so that spaces cannot split the argument.
            procInfo.Arguments = "rsautl -encrypt -pubin -inkey " + "\"" + (outPath + ".enc").Replace("\"", "\\\"") + "\"";

            procInfo.UseShellExecute = false;
            procInfo.RedirectStandardOutput = true;
            procInfo.RedirectStandardError = true;

            try
            {
                using (var p1 = Process.Start(procInfo))
                {
                    if (p1 != null)
                        using (var outp = p1.StandardOutput)
                        {
                            var result = outp.ReadToEnd();
                            // Groups[1] holds only the digits, for example "1" from "1 bytes". A failed
                            // parse throws, which is logged, and isOssl stays false.
                            var byteCount = int.Parse(progressRegexBytes.Match(result).Groups[1].Value);
                            var percent = int.Parse(progressRegexPercent.Match(result).Groups[1].Value);

                            // For example, output containing "1 bytes" and "0%" gives true, while
                            // "256 bytes" with "100%" gives false and is logged at debug level.
                            isOssl = byteCount == 1 && percent == 0;

                            if (isOssl != true)
                            {
                                logger.Debug("{0}: {1}", "Verify", result);
                            }
                        }
                }

                // The removal sits inside the try, so it runs only when starting the process and
                // parsing its output complete without throwing.
                SafeFileUtils.RemoveFileSafe(new[] { outPath });
            }
            catch (Exception e)
            {
                logger.Error(e, "Execute p1.Start()");
            }

            logger.Debug("{0}: {1} {2}", "Verify", "Was verified", isOssl);
           
            return isOssl;
        }
        
        /// <summary>
        /// Overwrites any existing file at path.
        /// </summary>
        private static void CreateFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }
    }
    
     /// <summary>
     /// Each method opens a new connection from the injected factory and disposes it after a single
     /// operation.
     /// </summary>
     public class VaultSemaphorePostgreSqlHelper : IVaultSemaphorePostgreSqlHelper
    {
        #region Private Members

        private static readonly Logger logger = LogManager.GetLogger("VaultSemaphorePostgreSqlHelper");

        private readonly IConnectionFactory connectionFactory;

        #endregion

        public VaultSemaphorePostgreSqlHelper(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        }
        
        /// <summary>
        /// Deletes every row in vault_semaphore. Failures are logged and not rethrown, so callers
        /// cannot tell whether the table was cleared.
        /// </summary>
        public void TruncateLockTable()
        {
            try
            {
                using (var connection = connectionFactory.CreateConnection())
                {
                    connection.Open();

                        const string sql = "TRUNCATE TABLE vault_semaphore;";
                        connection.Execute(sql);
                }

                logger.Trace("Vault semaphore table truncated");
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception on TruncateLockTable");
            }
        }

        /// <summary>
        /// Deletes the maintenance and backup lock rows for one service account, using names from
        /// VaultSemaphoreManagerPostgreSql.BuildLockNames.
        /// </summary>
        public void ReleaseLocks(string serviceAccountId)
        {
            // This check sits outside the try, so anything it throws reaches the caller instead of
            // being logged.
            ThrowIf.Argument.IsNull<string>(serviceAccountId, "Service account id");

            try
            {
                var (maintenanceLockName, backupLockName) =
                    VaultSemaphoreManagerPostgreSql.BuildLockNames(serviceAccountId);

                using (var connection = connectionFactory.CreateConnection())
                {
                    connection.Open();

                    const string sql = "DELETE FROM vault_semaphore WHERE lock_name = @LockName;";

                    // The two deletes are separate statements with no transaction, and a name with
                    // no matching row deletes nothing.
                    connection.Execute(sql, new { LockName = maintenanceLockName });
                    connection.Execute(sql, new { LockName = backupLockName });
                }

                logger.Trace("Locks [{0}] was released", serviceAccountId);
            }
            catch (Exception e)
            {
                // Any failure is logged with the account id and swallowed, so some lock rows may
                // remain afterwards.
                logger.Error(e,
                    "TruncateLockTable: Exception on ReleaseLocks for service account: {0}. Manual cleanup may be required",
                    serviceAccountId);
            }
        }
    }
}
