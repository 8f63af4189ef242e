// Stand-in for the Torletra client SDK: e-mail templates, attachment chips, MIME lookups and encrypted search tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Torletra.Models;

namespace Torletra.Models
{
    /// <summary>Campaign and template ids a template names in its torletra-template comment.</summary>
    public class EmailTemplateInfo
    {
        public string CampaignId { get; set; }
        public string TemplateId { get; set; }
    }
}

namespace Torletra.Json.Services
{
    public class EmailTemplateManager
    {
        public static EmailTemplateManager Instance { get; } = new EmailTemplateManager();

        private static readonly Regex InfoRegex = new Regex(@"<!--\s*torletra-template\s+campaign=""([^""]*)""\s+template=""([^""]*)""\s*-->", RegexOptions.IgnoreCase);

        /// <summary>The template's ids, or null when it names none.</summary>
        public EmailTemplateInfo GetTemplateInfo(string template)
        {
            var match = InfoRegex.Match(template ?? string.Empty);
            return match.Success ? new EmailTemplateInfo { CampaignId = match.Groups[1].Value, TemplateId = match.Groups[2].Value } : null;
        }
    }
}

namespace Torletra.Apis
{
    /// <summary>The HTML of the secure e-mail and of one attachment chip. A template can be replaced by a
    /// file named by appSettings "TorletraEmailTemplate" / environment TORLETRA_EMAIL_TEMPLATE.</summary>
    public static class TorletraApisResources
    {
        private const string DefaultTemplate =
            "<html><head><meta charset=\"utf-8\"></head><body>" +
            "<p>{{SENDER}} sent you a secure message: {{SUBJECT}}</p>" +
            "<p><a href=\"{{MICROTDFURL}}\">Open the message</a></p>" +
            "<div style=\"display:none\" data-tdf=\"base64\">{{TDF}}</div>" +
            "</body></html>";

        private const string ChipHtml =
            "<div class=\"tdf-attachment\" data-tdo=\"{{TDOID}}\"><img src=\"data:image/png;base64,{{ATTACHMENTIMAGEBASE64}}\" alt=\"\"/>" +
            "<a href=\"{{RCALINK}}\">{{FILENAME}}</a> <span>{{FILESIZE}}</span></div>";

        public static string GetMustacheTemplate()
        {
            var path = System.Configuration.ConfigurationManager.AppSettings["TorletraEmailTemplate"];
            if (string.IsNullOrEmpty(path)) path = Environment.GetEnvironmentVariable("TORLETRA_EMAIL_TEMPLATE");
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllText(path) : DefaultTemplate;
        }

        public static string GetAttachmentChipHtml() => ChipHtml;
    }

    /// <summary>An encrypted attachment as the e-mail shows it.</summary>
    public class AttachmentChipInfo
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string TdoIdentifier { get; set; }
        public string TdfXml { get; set; }

        public string FileSizeFormatted
        {
            get
            {
                if (FileSize < 1024) return FileSize + " B";
                if (FileSize < 1024 * 1024) return (FileSize / 1024.0).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " KB";
                return (FileSize / (1024.0 * 1024)).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " MB";
            }
        }

        /// <summary>The icon name for a file: its kind by extension ("pdf", "word", "excel", "image"...) plus "-large" when asked.</summary>
        public static string GetImageNameFromFileName(string fileName, bool large)
        {
            var ext = (Path.GetExtension(fileName ?? string.Empty) ?? string.Empty).TrimStart('.').ToLowerInvariant();
            string kind;
            switch (ext)
            {
                case "pdf": kind = "pdf"; break;
                case "doc": case "docx": case "rtf": kind = "word"; break;
                case "xls": case "xlsx": case "csv": kind = "excel"; break;
                case "ppt": case "pptx": kind = "powerpoint"; break;
                case "png": case "jpg": case "jpeg": case "gif": case "bmp": kind = "image"; break;
                case "zip": case "7z": case "rar": kind = "archive"; break;
                default: kind = "file"; break;
            }
            return large ? kind + "-large" : kind;
        }
    }

    public static class Lookups
    {
        /// <summary>Icon images by name, read as base64 from the PNG files of the folder named by
        /// appSettings "TorletraIconFolder" / environment TORLETRA_ICON_FOLDER (file name without extension).</summary>
        public static Dictionary<string, string> ImageToBase64Map { get; } = LoadIcons();

        public static Dictionary<string, string> MimeTypes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["txt"] = "text/plain", ["htm"] = "text/html", ["html"] = "text/html", ["csv"] = "text/csv",
            ["xml"] = "application/xml", ["json"] = "application/json", ["pdf"] = "application/pdf",
            ["rtf"] = "application/rtf", ["zip"] = "application/zip", ["7z"] = "application/x-7z-compressed",
            ["doc"] = "application/msword", ["xls"] = "application/vnd.ms-excel", ["ppt"] = "application/vnd.ms-powerpoint",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ["png"] = "image/png", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["gif"] = "image/gif",
            ["bmp"] = "image/bmp", ["tif"] = "image/tiff", ["tiff"] = "image/tiff", ["eml"] = "message/rfc822",
            ["msg"] = "application/vnd.ms-outlook", ["ics"] = "text/calendar", ["vcf"] = "text/vcard",
            ["mp3"] = "audio/mpeg", ["mp4"] = "video/mp4", ["wav"] = "audio/wav"
        };

        private static Dictionary<string, string> LoadIcons()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var folder = System.Configuration.ConfigurationManager.AppSettings["TorletraIconFolder"];
            if (string.IsNullOrEmpty(folder)) folder = Environment.GetEnvironmentVariable("TORLETRA_ICON_FOLDER");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, "*.png"))
                    map[Path.GetFileNameWithoutExtension(file)] = Convert.ToBase64String(File.ReadAllBytes(file));
            return map;
        }
    }
}

namespace Torletra.EncryptedSearch
{
    /// <summary>Search tokens that let the server match words without seeing them: each distinct word
    /// (letters and digits, lower-cased) becomes the hex HMAC-SHA256 of it under the search key.</summary>
    public class EncryptedSearchManager
    {
        public static EncryptedSearchManager Instance { get; } = new EncryptedSearchManager();

        private static readonly Regex WordRegex = new Regex(@"[\p{L}\p{Nd}]+", RegexOptions.Compiled);

        public IEnumerable<string> GenerateSearchTokens(string text, byte[] keyBytes)
        {
            if (string.IsNullOrEmpty(text) || keyBytes == null) return Enumerable.Empty<string>();
            var words = WordRegex.Matches(text).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).Distinct();
            using (var hmac = new HMACSHA256(keyBytes))
                return words.Select(w => Util.Utils.ByteToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(w))).ToLowerInvariant()).ToList();
        }
    }
}
