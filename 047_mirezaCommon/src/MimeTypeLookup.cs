using System;
using System.Collections.Generic;

namespace mireza.Common
{
    /// <summary>
    /// File extension for a MIME type (with the leading dot), for naming inline parts. Added by the
    /// exchange helper (the common area has no helper any more) for 029 TeamMessageBuilder, which
    /// names inline base64 images "{guid}{extension}". Unknown or empty types give "".
    /// </summary>
    public static class MimeTypeLookup
    {
        private static readonly Dictionary<string, string> Extensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "image/png", ".png" },
            { "image/jpeg", ".jpg" },
            { "image/jpg", ".jpg" },
            { "image/pjpeg", ".jpg" },
            { "image/gif", ".gif" },
            { "image/bmp", ".bmp" },
            { "image/x-ms-bmp", ".bmp" },
            { "image/tiff", ".tif" },
            { "image/webp", ".webp" },
            { "image/svg+xml", ".svg" },
            { "image/x-icon", ".ico" },
            { "image/vnd.microsoft.icon", ".ico" },
            { "image/heic", ".heic" },
            { "text/plain", ".txt" },
            { "text/html", ".html" },
            { "text/css", ".css" },
            { "text/csv", ".csv" },
            { "text/calendar", ".ics" },
            { "text/vcard", ".vcf" },
            { "application/pdf", ".pdf" },
            { "application/zip", ".zip" },
            { "application/json", ".json" },
            { "application/xml", ".xml" },
            { "text/xml", ".xml" },
            { "application/msword", ".doc" },
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", ".docx" },
            { "application/vnd.ms-excel", ".xls" },
            { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ".xlsx" },
            { "application/vnd.ms-powerpoint", ".ppt" },
            { "application/vnd.openxmlformats-officedocument.presentationml.presentation", ".pptx" },
            { "message/rfc822", ".eml" },
            { "audio/mpeg", ".mp3" },
            { "video/mp4", ".mp4" },
        };

        public static string GetExtensionForMimeType(string mimeType)
        {
            if (string.IsNullOrWhiteSpace(mimeType))
                return string.Empty;
            var type = mimeType.Split(';')[0].Trim();
            return Extensions.TryGetValue(type, out var extension) ? extension : string.Empty;
        }
    }
}
