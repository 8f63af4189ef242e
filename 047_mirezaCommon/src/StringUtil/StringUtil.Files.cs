using System.Data.Common;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace mireza.Common
{
    public static partial class StringUtil
    {
        /// <summary>
        /// Written between a file name and its extension; extensions are kept without it.
        /// </summary>
        public const string ExtensionSeparator = ".";

        /// <summary>
        /// One file filter entry: an extension, optionally written ".pdf" or "*.pdf", or "*.*" for all.
        /// </summary>
        public static readonly Regex FileFilterMatch = new Regex(@"^\*?\.?([\w\-$~#@!+=()\[\]{}]+|\*)$", RegexOptions.Compiled);

        private static readonly HashSet<string> WellKnownExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "txt", "csv", "rtf", "pdf", "doc", "docx", "docm", "dot", "dotx", "xls", "xlsx", "xlsm", "xlsb", "xlt", "xltx",
            "ppt", "pptx", "pptm", "pps", "ppsx", "pot", "potx", "odt", "ods", "odp", "vsd", "vsdx", "pub", "one", "mpp",
            "xml", "json", "html", "htm", "mht", "mhtml", "eml", "msg", "ics", "vcf", "zip", "7z", "rar", "gz", "tar",
            "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "svg", "ico", "heic", "webp", "mp3", "wav", "wma", "m4a",
            "mp4", "avi", "mov", "wmv", "mkv", "mpg", "mpeg", "exe", "msi", "dll", "js", "css", "ps1", "bat", "sql", "md"
        };

        /// <summary>
        /// The extension without its dot ("report.PDF" gives "PDF"), or an empty string. Never
        /// throws for characters a path may not hold.
        /// </summary>
        public static string GetExtensionSafe(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var name = fileName;
            var slash = name.LastIndexOfAny(new[] { '\\', '/' });
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }

            var dot = name.LastIndexOf('.');
            return dot < 0 || dot == name.Length - 1 ? string.Empty : name.Substring(dot + 1).Trim();
        }

        /// <summary>
        /// The text after the last dot of a title when it looks like an extension (1 to 10 letters
        /// or digits), else an empty string.
        /// </summary>
        public static string GetExtensionDirect(this string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return string.Empty;
            }

            var dot = title.LastIndexOf('.');
            if (dot < 0 || dot == title.Length - 1)
            {
                return string.Empty;
            }

            var extension = title.Substring(dot + 1);
            return extension.Length <= 10 && extension.All(char.IsLetterOrDigit) ? extension : string.Empty;
        }

        public static bool IsWellKnownExtension(this string extension)
        {
            return !string.IsNullOrEmpty(extension) && WellKnownExtensions.Contains(extension.TrimStart('.', '*'));
        }

        /// <summary>
        /// Characters a file name cannot hold become '_'.
        /// </summary>
        public static string CleanFileName(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            var invalid = Path.GetInvalidFileNameChars();
            return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        }

        /// <summary>
        /// The MIME type of an extension, given with or without its dot; unknown ones give
        /// application/octet-stream.
        /// </summary>
        public static string GetMimeTypeFromExtension(this string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return MimeTypes.MimeTypeDefault;
            }

            var ext = extension.Trim().TrimStart('*');
            if (!ext.StartsWith(ExtensionSeparator, StringComparison.Ordinal))
            {
                ext = ExtensionSeparator + ext;
            }

            return MimeMapping.GetMimeMapping("file" + ext);
        }

        /// <summary>
        /// The usual extension, without its dot, of a MIME type (Google document types map to the
        /// Office format they export to); unknown types give an empty string.
        /// </summary>
        public static string GetExtensionFromMimeType(this string mimeType)
        {
            if (string.IsNullOrWhiteSpace(mimeType))
            {
                return string.Empty;
            }

            switch (mimeType.Split(';')[0].Trim().ToLowerInvariant())
            {
                case MimeTypes.MimeTypeDocument: return "docx";
                case MimeTypes.MimeTypeSpreadsheet: return "xlsx";
                case MimeTypes.MimeTypePresentation: return "pptx";
                case MimeTypes.MimeTypeDrawing: return "png";
                case MimeTypes.MimeTypeScript: return "json";
                case MimeTypes.MimeTypeWordDocument: return "docx";
                case MimeTypes.MimeTypeExcelDocument: return "xlsx";
                case MimeTypes.MimeTypePowerpointDocument: return "pptx";
                case MimeTypes.MimeTypePdf: return "pdf";
                case MimeTypes.MimeTypeSvg: return "svg";
                case "text/plain": return "txt";
                case "text/html": return "html";
                case "text/csv": return "csv";
                case "text/calendar": return "ics";
                case "text/vcard":
                case "text/x-vcard": return "vcf";
                case "text/xml":
                case "application/xml": return "xml";
                case "application/json": return "json";
                case "application/rtf":
                case "text/rtf": return "rtf";
                case "application/msword": return "doc";
                case "application/vnd.ms-excel": return "xls";
                case "application/vnd.ms-powerpoint": return "ppt";
                case "application/zip": return "zip";
                case "message/rfc822": return "eml";
                case "application/vnd.ms-outlook": return "msg";
                case "image/jpeg": return "jpg";
                case "image/png": return "png";
                case "image/gif": return "gif";
                case "image/bmp": return "bmp";
                case "image/tiff": return "tif";
                case "audio/mpeg": return "mp3";
                case "video/mp4": return "mp4";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The image or document type of base64 data, read from its first bytes; unknown data gives
        /// application/octet-stream.
        /// </summary>
        public static string GetMimeTypeFromBase64String(string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return MimeTypes.MimeTypeDefault;
            }

            var comma = base64.IndexOf(',');
            if (base64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0)
            {
                var semicolon = base64.IndexOf(';');
                return base64.Substring(5, (semicolon > 0 && semicolon < comma ? semicolon : comma) - 5);
            }

            byte[] head;
            try
            {
                head = Convert.FromBase64String(base64.Length > 64 ? base64.Substring(0, 64) : base64.PadRight((base64.Length + 3) / 4 * 4, '='));
            }
            catch (FormatException)
            {
                return MimeTypes.MimeTypeDefault;
            }

            bool Starts(params byte[] magic) => head.Length >= magic.Length && !magic.Where((b, i) => head[i] != b).Any();

            if (Starts(0x89, 0x50, 0x4E, 0x47)) return "image/png";
            if (Starts(0xFF, 0xD8, 0xFF)) return "image/jpeg";
            if (Starts(0x47, 0x49, 0x46, 0x38)) return "image/gif";
            if (Starts(0x42, 0x4D)) return "image/bmp";
            if (Starts(0x49, 0x49, 0x2A, 0x00) || Starts(0x4D, 0x4D, 0x00, 0x2A)) return "image/tiff";
            if (Starts(0x25, 0x50, 0x44, 0x46)) return MimeTypes.MimeTypePdf;
            if (Starts(0x00, 0x00, 0x01, 0x00)) return "image/x-icon";
            if (Starts(0x52, 0x49, 0x46, 0x46) && head.Length >= 12 && head[8] == 0x57 && head[9] == 0x45) return "image/webp";
            if (Starts(0x3C, 0x73, 0x76, 0x67) || Starts(0x3C, 0x3F, 0x78, 0x6D)) return MimeTypes.MimeTypeSvg;
            return MimeTypes.MimeTypeDefault;
        }

        /// <summary>
        /// A new file name in the system temp folder (the file is not created).
        /// </summary>
        public static string GetTempFileNameInSystemTemp()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
        }

        /// <summary>
        /// The Windows folder; on other systems the WINDIR variable, else "C:\Windows".
        /// </summary>
        public static string GetWindowsDirectory()
        {
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (string.IsNullOrEmpty(windows))
            {
                windows = Environment.GetEnvironmentVariable("WINDIR");
            }

            return string.IsNullOrEmpty(windows) ? @"C:\Windows" : windows;
        }

        /// <summary>
        /// The "Data Source" of a connection string (the database file of SQLite), or null.
        /// </summary>
        public static string GetDataLocation(this string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }

            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            foreach (var key in new[] { "data source", "datasource", "filename" })
            {
                if (builder.TryGetValue(key, out var value) && value != null)
                {
                    return value.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// The body the server sent with a failed web request, or the exception message when it
        /// sent none.
        /// </summary>
        public static string GetWebExceptionResponse(WebException exception)
        {
            if (exception == null)
            {
                return null;
            }

            try
            {
                using (var response = exception.Response)
                using (var stream = response?.GetResponseStream())
                {
                    if (stream == null)
                    {
                        return exception.Message;
                    }

                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        var body = reader.ReadToEnd();
                        return string.IsNullOrEmpty(body) ? exception.Message : body;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is NotSupportedException || ex is WebException)
            {
                return exception.Message;
            }
        }

        public static bool IsValidUrl(this string url)
        {
            return Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsValidWebUrl(this string url)
        {
            return IsValidUrl(url) && Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) && uri.Host.Contains('.');
        }

        /// <summary>
        /// Every URL of the list (separated by ',', ';' or spaces) is an absolute https URL.
        /// </summary>
        public static bool IsValidHttpsUrl(this string urls)
        {
            if (string.IsNullOrWhiteSpace(urls))
            {
                return false;
            }

            return urls.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(u => Uri.TryCreate(u.Trim(), UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
