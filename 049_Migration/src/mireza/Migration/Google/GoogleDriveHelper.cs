/*
 * Decides whether a local file should be converted to a native Google format when uploaded, and to
 * which MIME type. A lowercase extension is mapped to a DocumentType through a lookup table that
 * the static constructor fills. ShouldConvert then combines that type with the size caps in
 * IsFileSizeAllowedForMimeType and the per-type conversion flags in Configuration. The file also
 * turns a local directory path into a forward-slash folder string relative to a base folder. It
 * checks whether an existing Drive file's first owner belongs to an accepted domain.
 */
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using mireza.Migration.Core;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using mireza.Common;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Handles special limitations of the google drive conversion.
    /// </summary>
    public static partial class GoogleDriveHelper
    {
        /// <summary>
        /// Text file limitation
        /// </summary>
        public const long MAX_SIZE_TEXT = 52428800;

        /// <summary>
        /// Spreadsheet file limitation
        /// </summary>
        public const long MAX_SIZE_SPREADSHEET = 104857600;

        /// <summary>
        /// Presentation file limitation
        /// </summary>
        public const long MAX_SIZE_PRESENTATION = 104857600;

        /// <summary>
        /// Other file limitation
        /// </summary>
        public const long MAX_SIZE_OTHER = 1073741824000;

        /// <summary>
        /// Keys are lowercase extensions with a leading dot. The default comparer is
        /// case-sensitive, so a caller must lowercase first, as ShouldConvert does.
        /// </summary>
        private static Dictionary<string, DocumentType> documentExtensions;

        /// <summary>
        /// Runs once, before the class is first used. Any extension not added here resolves to
        /// DocumentType.Other.
        /// </summary>
        static GoogleDriveHelper()
        {
            documentExtensions = new Dictionary<string, DocumentType>();

            // Word  
            documentExtensions[".doc"] = DocumentType.Text;
            documentExtensions[".docx"] = DocumentType.Text;
            documentExtensions[".dotx"] = DocumentType.Text;
            documentExtensions[".rtf"] = DocumentType.Text;
            documentExtensions[".txt"] = DocumentType.Text;

            // Excel  
            documentExtensions[".xls"] = DocumentType.Spreadsheet;
            documentExtensions[".xlsx"] = DocumentType.Spreadsheet;
            documentExtensions[".xltx"] = DocumentType.Spreadsheet;
            documentExtensions[".xps"] = DocumentType.Spreadsheet;
            documentExtensions[".csv"] = DocumentType.Spreadsheet;
            documentExtensions[".tsv"] = DocumentType.Spreadsheet;

            // Powerpoint  
            documentExtensions[".ppt"] = DocumentType.Presentation;
            documentExtensions[".pptx"] = DocumentType.Presentation;
            documentExtensions[".potx"] = DocumentType.Presentation;

            // Vsio
            documentExtensions[".vsd"] = DocumentType.Drawing;

            // OCR
            documentExtensions[".jpg"] = DocumentType.Ocr;
            documentExtensions[".jpeg"] = DocumentType.Ocr;

            documentExtensions[".png"] = DocumentType.Ocr;

            documentExtensions[".gif"] = DocumentType.Ocr;
        }

        /// <summary>
        /// Gets the type of the document from the extension.
        /// </summary>
        /// <param name="extension">The extensions.</param>
        /// <returns></returns>
        private static DocumentType GetDocumentTypeFromExtension(string extension)
        {
            // Unknown extensions fall through to Other, for example ".pdf" or "docx" without the
            // dot.
            if (documentExtensions.ContainsKey(extension))
            {
                return documentExtensions[extension];
            }
            else
            {
                return DocumentType.Other;
            }
        }

        /// <summary>
        /// Validates if a file should be converted according to the documentType and the filesize.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="ext">The file extensions.</param>
        /// <param name="byteSize">The byte size.</param>
        /// <param name="googleMimeType">Name of the google MIME type.</param>
        /// <returns>
        /// A true value if the file should be converted.
        /// </returns>
        public static bool ShouldConvert(Configuration configuration, string ext, long byteSize, ref string googleMimeType)
        {
            // Returns false without assigning googleMimeType, so the caller's value is left as it
            // was.
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }

            // Lowercasing lets ".DOCX" find the ".docx" entry.
            ext = ext.ToLowerInvariant();
            switch (GetDocumentTypeFromExtension(ext))
            {
                // Drawing and Ocr have no size check. The MIME type is assigned even when the
                // configuration flag makes the result false.
                case DocumentType.Drawing:
                    {
                        googleMimeType = "image/jpeg";
                        return configuration.DocumentsConvertDrawing;
                    }

                case DocumentType.Ocr:
                    {
                        googleMimeType = "application/vnd.google-apps.document";
                        return configuration.DocumentsConvertOcr;
                    }

                case DocumentType.Presentation:
                    {
                        // An oversized file breaks out of the switch and reaches the fallback at
                        // the end instead of returning here.
                        if (IsFileSizeAllowedForMimeType(DRIVE_MIME_TYPE_PRESENTATION, byteSize) == false)
                        {
                            break;
                        }

                        googleMimeType = DRIVE_MIME_TYPE_PRESENTATION;
                        return configuration.DocumentsConvertPresentation;
                    }

                case DocumentType.Spreadsheet:
                    {
                        if (IsFileSizeAllowedForMimeType(DRIVE_MIME_TYPE_SPREADSHEET, byteSize) == false)
                        {
                            break;
                        }

                        googleMimeType = DRIVE_MIME_TYPE_SPREADSHEET;
                        return configuration.DocumentsConvertSpreadsheet;
                    }

                case DocumentType.Text:
                    {
                        if (IsFileSizeAllowedForMimeType(DRIVE_MIME_TYPE_DOCUMENT, byteSize) == false)
                        {
                            break;
                        }

                        googleMimeType = DRIVE_MIME_TYPE_DOCUMENT;
                        return configuration.DocumentsConvertText;
                    }

                // Other also assigns the document MIME type, although it never converts.
                case DocumentType.Other:
                default:
                    googleMimeType = DRIVE_MIME_TYPE_DOCUMENT;
                    return false;
            }

            // Reached only through a size-check break. For example, a ".pptx" larger than
            // MAX_SIZE_PRESENTATION fails the check at the presentation case and ends here with
            // the document MIME type and false.
            googleMimeType = DRIVE_MIME_TYPE_DOCUMENT;
            return false;
        }

        /// <summary>
        /// Matches by exact string equality against the three DRIVE_MIME_TYPE constants, and the
        /// limits are inclusive. Any other MIME type, such as "image/jpeg", returns true with no
        /// cap.
        /// </summary>
        public static bool IsFileSizeAllowedForMimeType(string googleMimeType, long byteSize)
        {
            if (googleMimeType == DRIVE_MIME_TYPE_PRESENTATION)
            {
                return byteSize <= GoogleDriveHelper.MAX_SIZE_PRESENTATION;
            }

            if (googleMimeType == DRIVE_MIME_TYPE_SPREADSHEET)
            {
                return byteSize <= GoogleDriveHelper.MAX_SIZE_SPREADSHEET;
            }

            if (googleMimeType == DRIVE_MIME_TYPE_DOCUMENT)
            {
                return byteSize <= GoogleDriveHelper.MAX_SIZE_TEXT;
            }

            return true;
        }

        /// <summary>
        /// Google drive does not have folders, but a folder string in the filename.
        /// we need to concat the document base folder with any found in the file and remove the
        /// base folder from the file for correct permission checking.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>
        /// The concatted Filename.
        /// </returns>
        public static string GetUsableFolderName(FileInfo fileInfo, string folderPath)
        {
            // Stays empty when the file's directory does not start with folderPath, compared
            // case-insensitively.
            string filename = string.Empty;
            if (fileInfo.DirectoryName.ToLowerInvariant().StartsWith(folderPath.ToLowerInvariant()))
            {
                // Example: folderPath "C:\Docs" and DirectoryName "C:\Docs\A\B" give "\A\B", which
                // becomes "/A/B" and then "Docs/A/B" because C:\Docs has a parent.
                filename = fileInfo.DirectoryName.Substring(folderPath.Length);
                filename = filename.Replace('\\', '/');
                if (!filename.StartsWith("/"))
                {
                    filename = "/" + filename;
                }

                DirectoryInfo info = new DirectoryInfo(folderPath);
                // A drive root such as "C:\" has no parent. The leading slash is dropped so the
                // result starts with the subfolder, for example "C:\A" gives "A".
                if (info.Parent == null)
                {
                    filename = filename.Substring(1);
                }
                else
                {
                    filename = info.Name + filename;
                }

                // Empty only when the directory is the root folderPath itself. In that case the
                // root's own name is used.
                if (string.IsNullOrEmpty(filename))
                {
                    filename = info.Name;
                }
                else if (filename.EndsWith("/"))
                {
                    filename = filename.Substring(0, filename.Length - 1);
                }
            }

            return filename;
        }

        /// <summary>
        /// Is an existing google drive file valid.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="validDomains"></param>
		/// <param name="logger"></param>
        /// <returns></returns>
		public static bool IsValidExistingFile(global::Google.Apis.Drive.v2.Data.File file, HashSet<string> validDomains, ILogger logger)
        {
            // A missing file cannot be reused.
            if (file == null)
            {
                logger.Warn("File object not provided to lock i.e. already deleted or db information is wrong", "");
                return false;
            }

            // A file with no owner list is accepted as reusable, and only a warning is logged.
            if (file.Owners == null || file.Owners.Count == 0)
            {
                logger.Warn("Existing file {0} {1} is without an owner cant reuse it.", file.Title, file.Id);
                return true;
            }

            // Only the first owner is checked; any further owners are ignored.
            string email = file.Owners[0].EmailAddress;

            // The domain part of the owner's address must be in validDomains. The match uses the
            // HashSet's own comparer.
            if (!validDomains.Contains(StringUtil.GetEmailDomainPart(email)))
            {
                logger.Warn("Existing file {0} {1} is of user {2} cant reuse it.",
                    file.Title,
                    file.Id,
                    email
                );

                return false;
            }

            return true;
        }
    }
}
