using System;
using System.Linq;
using System.Text;
using mireza.Migration.Core;

namespace mireza.Migration.SharePoint.Common
{
    // Constant holders the SharePoint parts (025/029/040) use; their source files were not in
    // the sources. Written from the callers. Values marked "chosen" are not known from the source.

    /// <summary>Role-definition names written to the target (chosen: the built-in SharePoint names;
    /// the Google variants are distinct custom names so that GetRoleSharePoint2007 can reject them).</summary>
    public static class OneDriveRoleDef
    {
        public const string FoRead = "Read";
        public const string FoContribute = "Contribute";
        public const string Owner = "Full Control";
        public const string FoReadGoogle = "Read (Google)";
        public const string FoContributeGoogle = "Contribute (Google)";
    }

    /// <summary>Column names of the Teams metadata list (TeamMetadataManager).</summary>
    public static class TeamMetadataConstants
    {
        public const string ID = "ID";
        public const string TeamMetadataSourceId = "TeamMetadataSourceId";
        public const string TeamMetadataDestinationId = "TeamMetadataDestinationId";
        public const string TeamMetadataItemType = "TeamMetadataItemType";
        public const string TeamMetadataAdditionalData = "TeamMetadataAdditionalData";
    }

    /// <summary>Prefix of the Graph AdditionalData keys GraphServiceWriter builds
    /// (chosen "user": members are bound with "user@odata.bind").</summary>
    public static class TeamsTelemetryHelper
    {
        public const string TelemetryAdditionalDataPropertyName = "user";
    }

    /// <summary>Messages TeamsGroupImporter throws and logs.</summary>
    public static class GraphErrorMessages
    {
        public const string DefaultSharePointListNotFound = "The default document library of the group's SharePoint site was not found (";
        public const string CheckSharePointOnline = " Check that the group's SharePoint Online site has been provisioned.";
        public const string TeamSharePointListsNotFound = "No SharePoint lists were found for the team with group id {0}.";
        public const string ProcessChannelError = "Processing the channel failed: {0}";
        public const string GroupDocumentLibraryExistsMessage = "The group's document library already exists.";
        public const string GroupConversationsExistsMessage = "The group's conversations already exist.";
    }

    /// <summary>Mapping scopes of a user/group mapping entry (SharePointUserGroupManager).</summary>
    public static class MappingItem
    {
        public const string AzureMsTeams = "AzureMsTeams";
        public const string AzureUser = "AzureUser";
        public const string PrincipalName = "PrincipalName";
    }

    public static class CharConstants
    {
        public const char Slash = '/';
        public static readonly char[] CurlyBraces = { '{', '}' };
    }

    /// <summary>Graph chatMessageAttachment content types.</summary>
    public static class AttachmentTypes
    {
        public const string Reference = "reference";
        public const string TeamsMessageReference = "messageReference";
    }

    /// <summary>SharePoint Online naming and size rules.</summary>
    public static class SharePointOnlineValidation
    {
        /// <summary>Characters SharePoint Online does not accept in file and folder names.</summary>
        public static readonly char[] SpecialChars = { '"', '*', ':', '<', '>', '?', '/', '\\', '|' };

        /// <summary>Names SharePoint Online refuses as a whole file or folder name (case-insensitive).</summary>
        public static readonly string[] ReservedStringList =
        {
            ".lock", "CON", "PRN", "AUX", "NUL",
            "COM0", "COM1", "COM2", "COM3", "COM4", "COM5", "COM6", "COM7", "COM8", "COM9",
            "LPT0", "LPT1", "LPT2", "LPT3", "LPT4", "LPT5", "LPT6", "LPT7", "LPT8", "LPT9",
            "_vti_", "desktop.ini",
        };

        /// <summary>Largest file SharePoint Online stores (250 GB).</summary>
        public const long MaxFileSize = 250L * 1024 * 1024 * 1024;

        /// <summary>Longest decoded path SharePoint Online accepts.</summary>
        public const int MaxPathLength = 400;

        public const int MaxDescriptionLength = 63999;

        /// <summary>Appends "_" to a name that is reserved, or that contains "_vti_"
        /// or starts with "~$".</summary>
        public static string SharePointReservedStrings(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            if (ReservedStringList.Any(r => string.Equals(r, name, StringComparison.OrdinalIgnoreCase)))
                return name + "_";
            if (name.IndexOf("_vti_", StringComparison.OrdinalIgnoreCase) >= 0)
                name = name.Replace("_vti_", "_vti-");
            if (name.StartsWith("~$"))
                name = "_" + name.Substring(2);
            return name;
        }

        /// <summary>Cleans one folder name: invalid characters become "_", leading/trailing
        /// blanks and trailing dots go, reserved names get "_" appended.</summary>
        public static string ValidateFolder(string item)
        {
            if (string.IsNullOrEmpty(item))
                return item;
            var sb = new StringBuilder(item.Length);
            foreach (var c in item)
                sb.Append(SpecialChars.Contains(c) || char.IsControl(c) ? '_' : c);
            var name = sb.ToString().Trim().TrimEnd('.').Trim();
            if (name.Length == 0)
                name = "_";
            return SharePointReservedStrings(name);
        }

        /// <summary>"forms" is reserved as the first folder of a library: it becomes "forms_".</summary>
        public static string ValidateFirstFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            var lead = path.StartsWith("/") ? "/" : string.Empty;
            var rest = path.Substring(lead.Length);
            var slash = rest.IndexOf('/');
            var first = slash < 0 ? rest : rest.Substring(0, slash);
            if (string.Equals(first, "forms", StringComparison.OrdinalIgnoreCase))
                return lead + first + "_" + (slash < 0 ? string.Empty : rest.Substring(slash));
            return path;
        }

        /// <summary>Drops control characters (keeps tab/CR/LF) and cuts to the column limit.</summary>
        public static string ValidDescription(string description)
        {
            if (string.IsNullOrEmpty(description))
                return description;
            var sb = new StringBuilder(description.Length);
            foreach (var c in description)
                if (!char.IsControl(c) || c == '\r' || c == '\n' || c == '\t')
                    sb.Append(c);
            var s = sb.ToString();
            return s.Length > MaxDescriptionLength ? s.Substring(0, MaxDescriptionLength) : s;
        }

        /// <summary>False (with the reason) when the file has no name, is larger than SharePoint
        /// Online stores, or its name alone is longer than the path limit.</summary>
        public static bool IsValidFile(InternalDocument document, Configuration configuration, out string message)
        {
            message = null;
            if (document == null)
            {
                message = "No document.";
                return false;
            }
            if (string.IsNullOrWhiteSpace(document.FileName))
            {
                message = "The file has no name.";
                return false;
            }
            if (document.FileSize > MaxFileSize)
            {
                message = $"The file is {document.FileSize} bytes; SharePoint Online stores files up to {MaxFileSize} bytes.";
                return false;
            }
            if (document.FileName.Length > MaxPathLength)
            {
                message = $"The file name is {document.FileName.Length} characters; SharePoint Online accepts paths up to {MaxPathLength}.";
                return false;
            }
            return true;
        }
    }
}
