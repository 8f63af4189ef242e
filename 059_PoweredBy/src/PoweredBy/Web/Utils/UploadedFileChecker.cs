/*
 * Decides whether an uploaded file is of the type the caller expects: it matches the extension
 * first and then checks the content. Through an out string it reports which extensions are
 * accepted, with a localized error line in front when the check fails. The expected type comes
 * from the first recognised extension in a ';'-separated list. The first 8000 bytes decide whether
 * the file is text or binary, which picks the content validator, and every branch passes its
 * extension and format verdicts to Result, which builds the message and the return value. Verify
 * works on its own: it writes a .vbs file beside the upload, runs it with cscript.exe, and reads
 * success and error counts from the output.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Domain;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PoweredBy.Web.Utils
{
    public class UploadedFileChecker : IUploadedFileChecker
    {
        /// <summary>
        /// Captures a count from 0 to 100 that has whitespace before it and whitespace plus a
        /// Success word after it; for the output " 1 SUCCESS" the match value is "1". The error
        /// pattern below does the same for Error, error or ERROR, with an optional s.
        /// </summary>
        private readonly Regex _regexSuccessFound = new Regex(@"(?<=\s)(\d{1,2}|100)(?=\s(?:SUCCESS|Success))",
            RegexOptions.Compiled);

        private readonly Regex _regexErrorsFound = new Regex(@"(?<=\s)(\d{1,2}|100)(?=\s(?:Error|error|ERROR)s?)",
            RegexOptions.Compiled);

        private static readonly Logger Logger = LogManager.GetLogger(nameof(UploadedFileChecker));

        private static readonly List<string> ConfigExtensions = new List<string> { ".config" };
        private static readonly List<string> P12KeyExtensions = new List<string> { ".p12" };
        private static readonly List<string> jsonKeyExtensions = new List<string> { ".json" };
        private static readonly List<string> CsvExtensions = new List<string> { ".csv" };
        private static readonly List<string> PfxExtensions = new List<string> { ".pfx" };
        private static readonly List<string> ImageExtensions = new List<string> { ".jpg", ".png", ".gif" };
        private static readonly List<string> GoogleStorageKeyExtension = new List<string> { ".key2" };
        private static readonly List<string> AzureStorageKeyExtension = new List<string> { ".key" };

        private static readonly List<string> LotusIdExtensions = new List<string> { ".nsf" };


        /// <summary>
        /// Maps each type to its lowercase extensions, dot included. Lookups search these value
        /// lists rather than the keys.
        /// </summary>
        private static readonly Dictionary<UploadedFileType, List<string>> AcceptedTypesByExtensionsDictionary =
            new Dictionary<UploadedFileType, List<string>>()
            {
                {UploadedFileType.Config, ConfigExtensions},
                {UploadedFileType.p12Key, P12KeyExtensions},
                {UploadedFileType.jsonKey, jsonKeyExtensions},
                {UploadedFileType.Csv, CsvExtensions},
                {UploadedFileType.Pfx, PfxExtensions},
                {UploadedFileType.Image, ImageExtensions},
                {UploadedFileType.GoogleStorageKey, GoogleStorageKeyExtension},
                {UploadedFileType.AzureStorageKey, AzureStorageKeyExtension},
                {UploadedFileType.LotusIds, LotusIdExtensions}
            };

        /// <summary>
        /// Returns true only when the extension maps to the expected type and the content check
        /// passes. extensions ends up as the expected type's list, such as ".jpg;.png;.gif", with
        /// an error line in front on failure. Empty arguments throw ArgumentException.
        /// </summary>
        public bool GetFileStatus(string path, string fileName, string acceptedTypes, string platform, out string extensions)
        {
            extensions = null;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Argument 'path' should not be empty");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Argument 'fileExtension' should not be empty");
            }
            if (string.IsNullOrEmpty(acceptedTypes))
            {
                throw new ArgumentException("Argument 'acceptedTypes' should not be empty");
            }

            // Quotes are removed before the extension is taken, and it is lowercased, so
            // "photo.JPG" gives ".jpg".
            var fileExtension = Path.GetExtension(fileName.Replace("\"", string.Empty)).ToLower();
            var expectedTypes = acceptedTypes.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // When no list holds the extension, FirstOrDefault yields a default pair, so
            // actualType is the enum's default value.
            var actualType = AcceptedTypesByExtensionsDictionary.FirstOrDefault(a => a.Value.Contains(fileExtension)).Key;
            var expectedType = UploadedFileType.Unknown;
            // Entries of acceptedTypes are extensions, compared case-sensitively. The first one
            // that maps to a type wins and the rest are ignored: for ".txt;.png", ".txt" maps to
            // nothing and ".png" selects Image.
            foreach (var expectedTypeItem in expectedTypes)
            {
                expectedType = AcceptedTypesByExtensionsDictionary.FirstOrDefault(a => a.Value.Contains(expectedTypeItem))
                    .Key;
                if (expectedType != UploadedFileType.Unknown)
                {
                    break;
                }
            }


            if (expectedType == UploadedFileType.Unknown)
            {
                throw new ArgumentOutOfRangeException("acceptedTypes contains unknown Type");
            }

            extensions = string.Join(";", AcceptedTypesByExtensionsDictionary[expectedType]) ?? string.Empty;

            // Extension mismatch. The format is passed as null, meaning not checked, so Result
            // adds the wrong-extension line and returns false.
            if (expectedType != actualType)
            {
                return Result(false, default(bool?), ref extensions);
            }


            var finfo = new FileInfo(path);
            // Accepts sizes from 8 bytes up to 60 MiB (62,914,560 bytes); anything outside that
            // range gets the wrong-format line.
            if (finfo.Length > (60 * 1048576) || finfo.Length < 8)
            {
                return Result(false, false, ref extensions);
            }

            bool isBinary;
            using (var input = File.OpenRead(path))
            {
                // One Read may return fewer than 8000 bytes, so readLength, not the buffer size,
                // bounds the binary scan. The seek rewinds the stream so the StreamReader below
                // starts at the first byte.
                var readBuffer = new byte[8000];
                var readLength = input.Read(readBuffer, 0, 8000);
                input.Seek(0, SeekOrigin.Begin);

                isBinary = GetIsBinary(readBuffer, readLength);
                if (!isBinary)
                {
                    string readLine;
                    using (var readText = new StreamReader(input))
                    {
                        // Only the first line is read, for the CSV and config checks. Disposing
                        // the reader also closes input.
                        readLine = readText.ReadLine();
                    }

                    switch (expectedType)
                    {
                        case UploadedFileType.Csv:
                            // Already true here, because the type match above required it; the
                            // real test is a comma in the first line.
                            var isCsvExtension = CsvExtensions.Contains(fileExtension);
                            var isCsvFormat = !string.IsNullOrEmpty(readLine) && readLine.Contains(',');
                            return Result(isCsvExtension, isCsvFormat, ref extensions);
                        case UploadedFileType.Config:
                            var isCorrectExtension = ConfigExtensions.Contains(fileExtension);
                            // StreamReader drops a byte-order mark, so a BOM before "<?xml" still
                            // passes.
                            var isCorrectFormat = !string.IsNullOrEmpty(readLine) && readLine.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase);
                            return Result(isCorrectExtension, isCorrectFormat, ref extensions);
                        case UploadedFileType.AzureStorageKey:
                            return Result(AzureStorageKeyExtension.Contains(fileExtension), HasValidStorageKeyFile(path, UploadedFileType.AzureStorageKey), ref extensions);
                        case UploadedFileType.GoogleStorageKey:
                            return Result(GoogleStorageKeyExtension.Contains(fileExtension), HasValidStorageKeyFile(path, UploadedFileType.GoogleStorageKey), ref extensions);
                        case UploadedFileType.jsonKey:
                            var jsonString = File.ReadAllText(path).Trim();
                            // For the Box platform the file must have the JWT configuration
                            // layout; for every other platform it is checked against the ten-field
                            // key layout.
                            if (MigrationPlatformExport.Box.ToString().Equals(platform, StringComparison.OrdinalIgnoreCase))
                            {
                                return Result(jsonKeyExtensions.Contains(fileExtension), IsValidBoxJWTJsonFile(jsonString, UploadedFileType.BoxJWTConfig), ref extensions);
                            }
                            else
                            {
                                return Result(jsonKeyExtensions.Contains(fileExtension), IsValidJsonFile(jsonString, UploadedFileType.json), ref extensions);
                            }
                    }
                }
            }

            // A text file whose type has no text branch, and a binary file whose type has no
            // binary branch, both fall through to the wrong-format result at the end.
            if (isBinary)
            {
                switch (expectedType)
                {
                    case UploadedFileType.p12Key:
                        return Result(P12KeyExtensions.Contains(fileExtension), IsValidP12File(path), ref extensions);
                    case UploadedFileType.Pfx:
                        return Result(PfxExtensions.Contains(fileExtension), IsValidPfxFile(path), ref extensions);
                    case UploadedFileType.Image:
                        return Result(ImageExtensions.Contains(fileExtension), IsValidImageFile(path), ref extensions);
                    case UploadedFileType.LotusIds:
                        // Only the extension is checked for this type. Result is not called, so
                        // extensions gets no error line.
                        return LotusIdExtensions.Contains(fileExtension);
                }
            }

            return Result(false, false, ref extensions);
        }

        /// <summary>
        /// Null means the check was not made. A failed format check takes the message over a failed
        /// extension check, and the return is true only when both values are present and true. For
        /// example, Result(false, null) returns false and adds the wrong-extension line.
        /// </summary>
        private static bool Result(bool? isCorrectExtension, bool? isCorrectFormat, ref string extensions)
        {
            if (isCorrectFormat.HasValue && !isCorrectFormat.Value)
            {
                extensions = Localizer.Get("E_WRONG_FORMAT") + "\r\n" + extensions;
            }
            else if (isCorrectExtension.HasValue && !isCorrectExtension.Value)
            {
                extensions = Localizer.Get("E_WRONG_EXTENSION") + "\r\n" + extensions;
            }
            return isCorrectExtension.HasValue && isCorrectExtension.Value && isCorrectFormat.HasValue && isCorrectFormat.Value;
        }

        private static bool IsValidImageFile(string path)
        {
            try
            {
                using (var file = File.OpenRead(path))
                {
                    file.Seek(0, SeekOrigin.Begin);
                    // Image.FromStream throws for data it cannot decode, and the catch turns that
                    // into false. The decoded format is checked, not the extension, so a PNG saved
                    // as .gif still passes.
                    var image = Image.FromStream(file);
                    if (!(image.RawFormat.Equals(ImageFormat.Jpeg) || image.RawFormat.Equals(ImageFormat.Png) || image.RawFormat.Equals(ImageFormat.Gif)))
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch
            {
                // this is for case when its binary and also its not an image file
                return false;
            }
        }

        /// <summary>
        /// Any zero byte in the sample marks the file as binary. Text stored as UTF-16 holds zero
        /// bytes, so it counts as binary too.
        /// </summary>
        private static bool GetIsBinary(byte[] data, int size)
        {
            for (int i = 0; i < size; ++i)
            {
                if (data[i] == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsValidP12File(string path)
        {
            try
            {
                // Loads the file as a certificate with an empty password. Any failure to load is
                // logged and gives false.
                var certificate = new X509Certificate2(path, "", X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
                return certificate == null ? false : true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed {0} file. {1}", "p12", ex.Message);
            }

            return false;
        }

        private static bool IsValidPfxFile(string path)
        {
            try
            {
                // Only CryptographicException is caught, so any other exception leaves
                // GetFileStatus. A CryptographicException whose message contains "passphrase"
                // counts as a valid file.
                var certificate = CertificateHelper.X509Certificate2(null, path, string.Empty,
                    X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                return certificate == null ? false : true;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("passphrase"))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasValidStorageKeyFile(string path, UploadedFileType uploadedFileType)
        {
            try
            {
                // The trimmed text must be Base64; anything else throws FormatException, which is
                // caught as false. The decoded length decides the result: 44 Base64 characters
                // ending in one '=' decode to 32 bytes, which both key types accept.
                var content = Convert.FromBase64String(File.ReadAllText(path).Trim());
                if (uploadedFileType == UploadedFileType.AzureStorageKey)
                {
                    // Azure keys may decode to 16, 24, 32, 48 or 64 bytes; Google keys below must
                    // decode to exactly 32.
                    if (content.Length != 16
                        && content.Length != 24
                        && content.Length != 32
                        && content.Length != 48
                        && content.Length != 64)
                    {
                        return false;
                    }

                    return true;
                }
                else if (uploadedFileType == UploadedFileType.GoogleStorageKey)
                {
                    if (content.Length != 32)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
            catch { return false; };
        }

        /// <summary>
        /// Any exception gives false, including one raised for an empty string, for JSON that
        /// cannot be parsed, or for a root that is not an object.
        /// </summary>
        private static bool IsValidJsonFile(string json, UploadedFileType uploadedFileType)
        {
            try
            {
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                ThrowIf.Argument.IsEmpty(json, nameof(json));

                // Each listed property must be present with non-empty text, and a JSON null
                // renders as empty, so it fails. TryGetProperty matches names exactly, so the
                // case-insensitive option does not relax key casing.
                var jsonRequiredData = new List<string> { "type", "project_id", "private_key_id", "private_key", "client_email", "client_id", "auth_uri", "token_uri", "auth_provider_x509_cert_url", "client_x509_cert_url" };

                JsonElement jsonElement = JsonSerializer.Deserialize<JsonElement>(json, options);
                foreach (var jsonRequiredDataItem in jsonRequiredData)
                {
                    if (jsonElement.TryGetProperty(jsonRequiredDataItem, out var jsonElementItem))
                    {
                        if (string.IsNullOrEmpty(jsonElementItem.ToString()))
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
        /// Requires boxAppSettings with non-empty clientID, clientSecret and appAuth, and, inside
        /// appAuth, non-empty publicKeyId, passphrase and privateKey. Any exception gives false.
        /// </summary>
        private static bool IsValidBoxJWTJsonFile(string json, UploadedFileType uploadedFileType)
        {
            try
            {
                var jsonRequiredDataBoxAppSettings = new List<string> { "clientID", "clientSecret", "appAuth" };
                var jsonRequiredDataJeyPairId = new List<string> { "publicKeyId", "passphrase", "privateKey" };
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                JsonElement jsonElement = JsonSerializer.Deserialize<JsonElement>(json, options);
                if (!jsonElement.TryGetProperty("boxAppSettings", out var jsonElementChlidBoxAppSettings))
                {
                    return false;
                }

                foreach (var jsonRequiredDataBoxAppSettingsItem in jsonRequiredDataBoxAppSettings)
                {
                    if (jsonElementChlidBoxAppSettings.TryGetProperty(jsonRequiredDataBoxAppSettingsItem, out var jsonElementRequiredDataBoxAppSettingsItem))
                    {
                        if (string.IsNullOrEmpty(jsonElementRequiredDataBoxAppSettingsItem.ToString()))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // appAuth was already required above; this fetch gets its element so that its own
                // keys can be checked.
                if (!jsonElementChlidBoxAppSettings.TryGetProperty("appAuth", out var jsonElementGrandChlidAppAuth))
                {
                    return false;
                }

                foreach (var jsonRequiredDataIdKeyPairItem in jsonRequiredDataJeyPairId)
                {
                    if (jsonElementGrandChlidAppAuth.TryGetProperty(jsonRequiredDataIdKeyPairItem, out var jsonElementRequiredDataIdKeyPairItem))
                    {
                        if (string.IsNullOrEmpty(jsonElementRequiredDataIdKeyPairItem.ToString()))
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
        /// Writes filePath as the text of a script named filePath plus ".vbs" and runs that script
        /// with cscript.exe. Returns true only when the output reports exactly 1 success and 0
        /// errors.
        /// </summary>
        public bool Verify(string filePath)
        {
            var verifyResult = false;
            var vbScriptPath = filePath + ".vbs";
            WriteFile(vbScriptPath, filePath);
            // Rooted without a drive letter, so on Windows it resolves against the current drive.
            // When the file is absent, the script is removed and the method returns true without
            // running any check.
            var winPath = $"{Path.DirectorySeparatorChar}Windows{Path.DirectorySeparatorChar}system32{Path.DirectorySeparatorChar}cscript.exe";

            if (!SafeFileUtils.Exists(winPath))
            {
                SafeFileUtils.RemoveFileSafe(new[] { vbScriptPath });

                return true;
            }

            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = winPath,
                Arguments = "\"" + vbScriptPath + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            try
            {
                using (var process = System.Diagnostics.Process.Start(psi))
                {
                    if (process != null)
                    {
                        using (var streamReader = process.StandardOutput)
                        {
                            string strOutput = streamReader.ReadToEnd();
                            // The match value is empty when a pattern finds nothing, so int.Parse
                            // throws. The catch logs it and the method returns false.
                            int success = int.Parse(_regexSuccessFound.Match(strOutput).Value);
                            int error = int.Parse(_regexErrorsFound.Match(strOutput).Value);

                            verifyResult = success == 1 && error == 0;
                            if (!verifyResult)
                            {
                                Logger.Debug("{0} running error. {1}", "VBScript", strOutput);
                            }
                        }
                    }
                }

                SafeFileUtils.RemoveFileSafe(new[] { vbScriptPath });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Fail running VBScript for getting check file result");
            }

            Logger.Debug("Running {0}. {1}:{2}", "VBScript", "Verified", verifyResult);

            return verifyResult;
        }

        private static void WriteFile(string targetFilePath, string filePath)
        {
            File.WriteAllText(targetFilePath, filePath);
        }
    }

}
