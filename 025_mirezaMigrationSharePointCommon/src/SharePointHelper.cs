/*
 * Turns SharePoint client-object-model objects (lists, files, person properties) into the
 * migration's internal models, pulls copyable custom column definitions out of a list's schema
 * XML, writes field schema XML for creating columns, and builds and normalizes library paths. The
 * static ZenroVoFields table links these steps: list building uses it to report which importer
 * note columns a list already has, GetCustomFields excludes those names, and NoteFieldSchema takes
 * its column ids from it. BuildInternalSharePointListMetadata reads the SchemaXml captured by
 * BuildInternalSharePointList, so that list must first be built with getSchemaXml set to true.
 * Nothing here issues a server query, so every CSOM property read must already be loaded.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// SharePoint Helper
    /// </summary>
    public static class SharePointHelper
    {
        /// <summary>
        /// The field type text
        /// </summary>
        public const string FIELD_TYPE_TEXT = "Text";

        /// <summary>
        /// The field type note
        /// </summary>
        public const string FIELD_TYPE_NOTE = "Note";

        /// <summary>
        /// The field type boolean
        /// </summary>
        public const string FIELD_TYPE_BOOLEAN = "Boolean";

        /// <summary>
        /// The field type date time
        /// </summary>
        public const string FIELD_TYPE_DATETIME = "DateTime";

        /// <summary>
        /// The field type number
        /// </summary>
        public const string FIELD_TYPE_NUMBER = "Number";

        /// <summary>
        /// The log
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetLogger(Strings.LoggerName);

        /// <summary>
        /// The managed field types
        /// </summary>
        private static readonly Dictionary<string, string> managedFieldTypes = new Dictionary<string, string>
        {
            { "AppAuthor", FIELD_TYPE_TEXT },
            { "AppEditor", FIELD_TYPE_TEXT },
            { "_CommentCount", FIELD_TYPE_NUMBER },
            { "_DCDateCreated", FIELD_TYPE_DATETIME },
            { "Created", FIELD_TYPE_DATETIME },
            { "_LikeCount", FIELD_TYPE_NUMBER },
            { "Modified", FIELD_TYPE_DATETIME },
            { "SMTotalFileStreamSize", FIELD_TYPE_TEXT }
        };

        /// <summary>
        /// The field types allowed for custom fields
        /// </summary>
        private static readonly List<string> allowedFieldTypes = new List<string>
        {
            FIELD_TYPE_TEXT,
            FIELD_TYPE_NOTE,
            FIELD_TYPE_BOOLEAN,
            FIELD_TYPE_DATETIME,
            FIELD_TYPE_NUMBER
        };

        /// <summary>
        /// The zenrovo fields: the note fields the importer adds to a library or a Teams metadata
        /// list, by name, with the field id (a GUID) that NoteFieldSchema writes (ids chosen).
        /// </summary>
        public static readonly Dictionary<string, string> ZenroVoFields = new Dictionary<string, string>
        {
            { "CloudmigrationFilePathRel", "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e01" },
            { "CloudmigrationJobId", "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e02" },
            { "CloudmigrationThumbnailUrlUnc", "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e03" },
            { "CloudmigrationThumbnailEven", "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e04" },
            { TeamMetadataConstants.TeamMetadataSourceId, "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e05" },
            { TeamMetadataConstants.TeamMetadataDestinationId, "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e06" },
            { TeamMetadataConstants.TeamMetadataItemType, "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e07" },
            { TeamMetadataConstants.TeamMetadataAdditionalData, "5e3b1c2a-7f41-4a8e-9d62-0c1f8a4b7e08" }
        };

        /// <summary>
        /// Builds the person properties.
        /// </summary>
        /// <param name="personProperties">The person properties.</param>
        /// <returns>The <see cref="PersonPropertiesCsom"/>.</returns>
        public static PersonPropertiesCsom BuildPersonProperties(PersonProperties personProperties)
        {
            // Maps the account name, profile property set, display name and personal URL onto the
            // PersonPropertiesCsom model; these properties must already be loaded on the client
            // context, since they are read directly here.
            return new PersonPropertiesCsom
            {
                AccountName = personProperties.AccountName,
                UserProfileProperties = personProperties.UserProfileProperties,
                DisplayName = personProperties.DisplayName,
                PersonalUrl = personProperties.PersonalUrl
            };
        }

        /// <summary>
        /// Builds the internal share point list.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="getAllFields">If true get all fields.</param>
        /// <param name="getSchemaXml">If true get schema XML.</param>
        /// <param name="siteId">The site id.</param>
        /// <param name="webId">The web id.</param>
        /// <returns>The <see cref="InternalSharePointList"/>.</returns>
        public static InternalSharePointList BuildInternalSharePointList(this List list, bool getAllFields, bool getSchemaXml, Guid siteId, Guid webId)
        {
            // Beyond a non-null list, RootFolder and its Properties.FieldValues must be loaded,
            // because the root folder unique id and the source list id are both read from that
            // property bag.
            ThrowIf.Argument.IsNull(list, nameof(list));
            if (list?.RootFolder?.Properties?.FieldValues == null)
            {
                throw new Exception("List exceptions when getting RootFolder because the properties and FieldValues are null.");
            }

            string rootFolderUniqueId = string.Empty;
            if (list.RootFolder.Properties.FieldValues.ContainsKey(Strings.RootFolderUniqueId))
            {
                // Normalizes the stored value: the "GUID:" prefix is removed, surrounding curly
                // braces are trimmed and the text is lower-cased, so "GUID:{AB12}" becomes "ab12".
                rootFolderUniqueId = list.RootFolder.Properties.FieldValues[Strings.RootFolderUniqueId]?.ToString().Replace("GUID:", string.Empty).Trim(CharConstants.CurlyBraces).ToLower();
                // A key that is present but holds null, or holds only the prefix and braces,
                // counts as a broken list and aborts the build; a missing key leaves the id as an
                // empty string instead.
                if (string.IsNullOrEmpty(rootFolderUniqueId))
                {
                    throw new Exception("List exceptions when getting RootFolder.GUID. Just something invalid in list.");
                }
            }

            // With getAllFields false, only static names that are keys of ZenroVoFields are kept,
            // which tells the caller which importer note columns the list already has.
            // SourceListId is null when its key is absent, Hash is set to empty here, and
            // SchemaXml is filled only when requested. The role assignments must also be loaded,
            // because they are passed to OneDriveHelper.RoleAssignments.
            return new InternalSharePointList
            {
                Id = list.Id,
                Title = list.Title,
                Created = list.Created,
                BaseTemplate = list.BaseTemplate,
                EntityTypeName = list.EntityTypeName,
                SourceListId = list.RootFolder.Properties.FieldValues.ContainsKey(Strings.SourceListId)
                    ? list.RootFolder.Properties.FieldValues[Strings.SourceListId]?.ToString()
                    : null,
                Fields = getAllFields ? list.Fields.Select(d => d.StaticName).ToList() : (from d in list.Fields select d.StaticName).Where(d => ZenroVoFields.ContainsKey(d)).ToList(),
                ServerRelativeUrl = list.RootFolder.ServerRelativeUrl,
                ItemCount = list.ItemCount,
                Hidden = list.Hidden,
                Modified = list.LastItemModifiedDate,
                EnableVersioning = list.EnableVersioning,
                SharePointRoleAssignment = OneDriveHelper.RoleAssignments(list.RoleAssignments.ToList()),
                Hash = string.Empty,
                BaseType = list.BaseType.ToString(),
                IsCatalog = list.IsCatalog,
                RootFolderUniqueId = rootFolderUniqueId,
                SchemaXml = getSchemaXml ? list.SchemaXml : string.Empty,
                SiteId = siteId.ToString(),
                WebId = webId.ToString()
            };
        }

        /// <summary>
        /// Builds the internal share point list metadata.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>The <see cref="InternalSharePointListMetadata"/>.</returns>
        public static InternalSharePointListMetadata BuildInternalSharePointListMetadata(InternalSharePointList list, Configuration configuration, string userId)
        {
            // The custom fields come from the list's SchemaXml, so the list must have been built
            // with getSchemaXml true; an empty schema fails GetCustomFields' argument guard, which
            // sits outside its try block, so the failure reaches this caller.
            InternalSharePointListMetadata internalSharePointListMetadata = new InternalSharePointListMetadata(configuration, userId)
            {
                Id = list.Id.ToString(),

                CustomFields = GetCustomFields(list.SchemaXml)
            };

            return internalSharePointListMetadata;
        }

        /// <summary>
        /// Gets the custom fields.
        /// </summary>
        /// <param name="schemaXml">The schema XML.</param>
        /// <returns>List of <see cref="InternalSharePointListField"/>.</returns>
        public static List<InternalSharePointListField> GetCustomFields(string schemaXml)
        {
            // This guard runs before the try, so an empty schema surfaces as an exception, while
            // malformed XML or any later failure is caught and logged below.
            ThrowIf.Argument.IsEmpty(schemaXml, nameof(schemaXml));
            var ret = new List<InternalSharePointListField>();
            try
            {
                var xmlDoc = XDocument.Parse(schemaXml);
                // Descendants matches Field elements at any depth of the schema document, not only
                // direct children of the root.
                var fields = xmlDoc.Descendants("Field");

                // The excluded system column names are rebuilt as a new list on each call.
                List<string> avoidFields = AvoidedFields();

                foreach (var field in fields)
                {
                    var attrIsFacetField = field.Attribute("IsFacetField");
                    // Fields whose IsFacetField attribute is "True" are skipped; a field without the
                    // attribute goes on.
                    if (attrIsFacetField != null && attrIsFacetField.Value == bool.TrueString)
                    {
                        continue;
                    }

                    // Get each attribute
                    var columnName = field.Attribute("Name")?.Value;
                    // A field with no Type attribute yields null, which allowedFieldTypes does not
                    // contain, so the next test drops it. Names in ZenroVoFields are dropped as
                    // well, so the importer's own note columns are not copied as custom fields.
                    var columnType = field.Attribute("Type")?.Value;

                    // Skip if no name, type not allowed or in avoid list
                    if (string.IsNullOrEmpty(columnName) || avoidFields.Contains(columnName) || !allowedFieldTypes.Contains(columnType) || ZenroVoFields.ContainsKey(columnName))
                    {
                        continue;
                    }

                    var id = field.Attribute("ID")?.Value;
                    var displayName = field.Attribute("DisplayName")?.Value;
                    var description = field.Attribute("Description")?.Value;
                    // When the attribute is absent this defaults to "False"; FieldSchema later
                    // writes this raw text into both ShowInNewForm and ShowInEditForm.
                    var showInViewForms = field.Attribute("ShowInViewForms")?.Value ?? bool.FalseString;
                    var readOnly = field.Attribute("ReadOnly")?.Value;
                    var sealed1 = field.Attribute("Sealed")?.Value;

                    // bool.TryParse ignores case and surrounding whitespace, so "TRUE" also skips
                    // the field, while a missing or unparsable value keeps it.
                    if (bool.TryParse(readOnly, out bool readOnlyBool) && readOnlyBool)
                    {
                        continue;
                    }

                    // Sealed follows the same rule: only a value that parses as true excludes the
                    // field.
                    if (bool.TryParse(sealed1, out bool sealedBool) && sealedBool)
                    {
                        continue;
                    }

                    // Skip if no id or no displayName
                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(displayName) || string.IsNullOrEmpty(columnType))
                    {
                        continue;
                    }

                    // The whole Field element is written at trace level for each field that passed
                    // every filter.
                    log.Trace("XMLPROP|{@p}", field);

                    // For example, <Field Type="Text" Name="Dept" ID="x1"
                    // DisplayName="Department"/> passes every test and yields Id "x1", Name
                    // "Dept", Type "Text", a null Description and ShowInViewForms "False".
                    // Attribute text is stored exactly as written.
                    ret.Add(new InternalSharePointListField
                    {
                        Id = id,
                        Name = columnName,
                        DisplayName = displayName,
                        Type = columnType,
                        Description = description,
                        ShowInViewForms = showInViewForms
                    });
                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so the caller gets whatever fields
                // were collected before the failure, which may be an empty list.
                log.Error(ex, "mireza.Migration.SharePoint.Common.SharePointHelper.GetCustomFields");
            }

            return ret;
        }

        /// <summary>
        /// Avoideds the fields.
        /// </summary>
        /// <returns>List of string.</returns>
        private static List<string> AvoidedFields()
        {
            // System and calculated columns such as Created, Modified, ID and FileRef are excluded
            // by name, whatever their type. Listing a name twice has no effect, because the list
            // is used only for Contains.
            return new List<string>
            {
                "Attachments",
                "ContentType",
                "ContentTypeId",
                "Created",
                "AppAuthor",
                "AppEditor",
                "DocIcon",
                "_CheckinComment",
                "FileLeafRef",
                "Modified",
                "_HasCopyDestinations",
                "ID",
                "_LikeCount",
                "_CommentCount",
                "MetaInfo",
                "FileRef",
                "File_x0020_Type",
                "FileSizeDisplay",
                "InstanceID",
                "FolderChildCount",
                "Order",
                "_Level",
                "SMTotalSize",
                "SortBehavior",
                "_SourceUrl",
                "IconOverlay",
                "GUID",
                "UniqueId",
                "SMTotalFileStreamSize",
                "Edit",
                "FolderChildCount",
                "Order"
            };
        }

        /// <summary>
        /// Builds the internal share point file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The <see cref="FileCsom"/>.</returns>
        public static FileCsom BuildFile(Microsoft.SharePoint.Client.File file)
        {
            // Every property read here, including ListItemAllFields.Id and ServerRelativePath,
            // must be loaded beforehand, since CSOM throws when an unloaded property is read. Url
            // holds the URL the client context was opened on, not the file's own address.
            return new FileCsom
            {
                Id = file.ListItemAllFields.Id,
                ServerRelativeUrl = file.ServerRelativeUrl,
                LinkingUrl = file.LinkingUrl,
                DecodedUrl = file.ServerRelativePath.DecodedUrl,
                UniqueId = file.UniqueId,
                Length = file.Length,
                Url = file.Context.Url
            };
        }

        /// <summary>
        /// Builds the internal share point lists.
        /// </summary>
        /// <param name="lists">The lists.</param>
        /// <param name="getAllFields">If true get all fields.</param>
        /// <param name="getSchemaXml">If true get schema XML.</param>
        /// <param name="siteId">The site id.</param>
        /// <param name="webId">The web id.</param>
        /// <returns>List of <see cref="InternalSharePointList"/>.</returns>
        public static List<InternalSharePointList> BuildInternalSharePointLists(List<List> lists, bool getAllFields, bool getSchemaXml, Guid siteId, Guid webId)
        {
            var ret = new List<InternalSharePointList>();

            // Lists are converted in input order; an exception from any one list, such as unloaded
            // root folder properties, ends the whole call and no partial result is returned.
            lists.ForEach(spList =>
            {
                ret.Add(BuildInternalSharePointList(spList, getAllFields, getSchemaXml, siteId, webId));
            });

            return ret;
        }

        /// <summary>
        /// Returns the schema for a zenrovo note field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        public static string NoteFieldSchema(string fieldName)
        {
            // The name must be non-empty and must also be a key of ZenroVoFields, because the
            // column id is fixed by that table.
            ThrowIf.Argument.IsEmpty(fieldName, nameof(fieldName));
            // Only names present in ZenroVoFields are accepted; any other name throws.
            if (!ZenroVoFields.ContainsKey(fieldName))
            {
                throw new Exception(fieldName + " is not a note field in Logic.ZenroVo");
            }

            string fieldId = ZenroVoFields[fieldName];

            // The tripled braces write literal braces around the id, so id "abc" gives ID="{abc}".
            // The one name fills StaticName, Name and DisplayName, escaped with
            // SecurityElement.Escape so that &, <, > and quotes become XML entities. The column is
            // a Note shown in the new and edit forms, has an empty description and
            // DisplaceOnUpgrade is True.
            string fieldStr = string.Format(
                "<Field Type=\"{3}\" ID=\"{{{0}}}\" StaticName=\"{1}\" Name=\"{1}\" DisplayName=\"{2}\" ShowInNewForm=\"{4}\" ShowInEditForm=\"{4}\" Description=\"{5}\" DisplaceOnUpgrade=\"{6}\" />",
                fieldId,
                SecurityElement.Escape(fieldName),
                SecurityElement.Escape(fieldName),
                FIELD_TYPE_NOTE,
                bool.TrueString,
                string.Empty,
                bool.TrueString);

            return fieldStr;
        }

        /// <summary>
        /// Gets the schema for the field.
        /// </summary>
        /// <param name="internalSharePointListField">The internal share point list field.</param>
        /// <returns>The schem for the field</returns>
        public static string FieldSchema(InternalSharePointListField internalSharePointListField)
        {
            // Only Id, Name and DisplayName are required; Type, Description and ShowInViewForms
            // are not checked.
            ThrowIf.Argument.IsNull(internalSharePointListField, nameof(internalSharePointListField));
            ThrowIf.Argument.IsEmpty(internalSharePointListField.Id, nameof(internalSharePointListField.Id));
            ThrowIf.Argument.IsEmpty(internalSharePointListField.Name, nameof(internalSharePointListField.Name));
            ThrowIf.Argument.IsEmpty(internalSharePointListField.DisplayName, nameof(internalSharePointListField.DisplayName));

            // Compared with NoteFieldSchema, the type comes from the field, ShowInViewForms fills
            // both form flags, Description is escaped, and DisplaceOnUpgrade is False. Id is
            // placed between the added braces exactly as stored; Type and ShowInViewForms are
            // inserted without escaping.
            string fieldStr = string.Format(
                "<Field Type=\"{3}\" ID=\"{{{0}}}\" StaticName=\"{1}\" Name=\"{1}\" DisplayName=\"{2}\" ShowInNewForm=\"{4}\" ShowInEditForm=\"{4}\" Description=\"{5}\" DisplaceOnUpgrade=\"{6}\" />",
                internalSharePointListField.Id,
                SecurityElement.Escape(internalSharePointListField.Name),
                SecurityElement.Escape(internalSharePointListField.DisplayName),
                internalSharePointListField.Type,
                internalSharePointListField.ShowInViewForms,
                SecurityElement.Escape(internalSharePointListField.Description),
                bool.FalseString);

            return fieldStr;
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="document">The document.</param>
        /// <returns>The path to be added to document library.</returns>
        public static string GetPath(Configuration configuration, InternalDocument document)
        {
            string toPath;

            // For folders the result depends on sentinel entries in FolderNames. The ordering is
            // irrelevant to the counts, and only affects which non-empty name comes first.
            if (document.IsFolder)
            {
                // Exactly one null folder name with DocumentsTopLevelFolder off puts the folder at
                // the library root, so the result becomes "/".
                if ((from d in document.FolderNames orderby d select d).Count(d => d == null) == 1 && !configuration.DocumentsTopLevelFolder)
                {
                    toPath = string.Empty;
                }
                else if ((from d in document.FolderNames orderby d select d).Count(d => d == string.Empty) == 1)
                {
                    // Exactly one empty-string folder name makes the folder's own name the whole
                    // path, so FileName "Reports" gives "/Reports".
                    toPath = document.FileName;
                }
                else
                {
                    // Otherwise the first non-empty name in sorted order becomes the parent:
                    // FolderNames {"B", "A"} with FileName "X" gives "A/X", then "/A/X".
                    toPath = string.Join("/", (from d in document.FolderNames orderby d select d).FirstOrDefault(d => !string.IsNullOrEmpty(d)), document.FileName);
                }
            }
            else
            {
                // For a file only the target folder is returned, not the file name: the first
                // non-empty folder name in sorted order, so {"Docs"} gives "/Docs".
                toPath = string.Join(
                    "/",
                    (from d in document.FolderNames
                     orderby d
                     select d).FirstOrDefault(d => !string.IsNullOrEmpty(d)));
            }

            // A leading slash is added so every result is rooted; an empty path becomes "/".
            if (!toPath.StartsWith("/"))
            {
                toPath = "/" + toPath;
            }

            return toPath;
        }

        /// <summary>
        /// Ensures the correct CSOM path.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>A valid CSOM path.</returns>
        public static string EnsureCorrectCsomPath(string listName, string folderPath, string fileName = null)
        {
            ThrowIf.Argument.IsEmpty(listName, nameof(listName));
            // Leading and trailing slashes are trimmed from the folder so the joins below never
            // double them; a null folder becomes empty.
            folderPath = string.IsNullOrEmpty(folderPath) ? string.Empty : folderPath.Trim(CharConstants.Slash);

            // For example ("Docs", "/a/b/", "/f.txt") gives "Docs/a/b/f.txt", and ("Docs", null)
            // gives "Docs". The list name itself is not trimmed.
            return listName + (string.IsNullOrEmpty(folderPath) ? string.Empty : "/" + folderPath) + (string.IsNullOrEmpty(fileName) ? string.Empty : "/" + fileName.Trim(CharConstants.Slash));
        }

        /// <summary>
        /// Ensures the start end slash removed.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The path without the start and ending.</returns>
        public static string EnsureStartEndSlashRemoved(string folderPath, string fileName)
        {
            // Each non-empty part gets one leading slash after its own slashes are trimmed:
            // ("a/b/", "f") gives "/a/b/f", and two empty parts give an empty string.
            return (string.IsNullOrEmpty(folderPath) ? string.Empty : "/" + folderPath.Trim(CharConstants.Slash)) + (string.IsNullOrEmpty(fileName) ? string.Empty : "/" + fileName.Trim(CharConstants.Slash));
        }

        /// <summary>
        /// Encodes the path.
        /// </summary>
        /// <param name="itemUrl">The item URL.</param>
        /// <returns>Encoded path.</returns>
        public static string EncodePath(string itemUrl)
        {
            // Splitting on '/' and dropping empty entries collapses repeated, leading and trailing
            // slashes, so "//x/" yields the single segment "x".
            string[] result = itemUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder path = new StringBuilder();
            foreach (string item in result)
            {
                // Each segment is escaped separately so the slashes stay path separators while a
                // space, '#' or '%' inside a name is encoded; "/a b/c#1" becomes "/a%20b/c%231".
                path.Append("/" + Uri.EscapeDataString(item));
            }

            // The result starts with a slash whenever any segment exists, and is empty when the
            // input has none.
            return path.ToString();
        }

        /// <summary>
        /// Logs the stream flow.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="exception">The exception.</param>
        public static void LogStreamFlow(NLog.Logger logger, string documentId, string methodName, Exception exception = null)
        {
            // Without an exception the step is traced; with one, the same document id and method
            // name are logged at error level together with the exception.
            if (exception == null)
            {
                logger.Trace("GetDocumentX>{0}>{1}", documentId, methodName);
                return;
            }

            logger.Error(exception, "GetDocumentXException>{0}>{1}", documentId, methodName);
        }

        /// <summary>
        /// Determines whether [is office file] [the specified file name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>If the file is an office file.</returns>
        public static bool IsOfficeFile(string fileName)
        {
            var officeExtensions = new List<string>
            {
                ".doc",
                ".docm",
                ".docx",
                ".emf",
                ".odp",
                ".ods",
                ".odt",
                ".pdn",
                ".pdf",
                ".pps",
                ".ppsm",
                ".pptx",
                ".ppt",
                ".pptm",
                ".ppsx",
                ".rtf",
                ".tlb",
                ".tif",
                ".tiff",
                ".txt",
                ".vsd",
                ".vsdm",
                ".vsdx",
                ".xlsb",
                ".xlsx",
                ".xls",
                ".xlsm",
                ".xlsx",
                ".xlsj",
                ".xlsm",
                ".xht",
                ".csv",
                ".tsv",
                ".tab",
                ".ps",
                ".docx",
                ".rtf",
                ".prn",
                ".txt",
                ".xml",
                ".xps",
                ".bmp",
                ".dib",
                ".gif",
                ".jfif",
                ".jpe",
                ".jpeg",
                ".jpg",
                ".png",
                ".tif",
                ".tiff",
                ".dhtml",
                ".htm",
                ".html",
                ".mhtml",
                ".mht",
                ".dhtml",
                ".htm",
                ".html",
                ".mhtml",
                ".mht",
                ".CSV",
                ".DOC",
                ".DOCM",
                ".DOCX",
                ".EMF",
                ".ODP",
                ".ODS",
                ".ODT",
                ".PDF",
                ".PDN",
                ".PPS",
                ".PPSM",
                ".PPSX",
                ".PPT",
                ".PPTM",
                ".PPTX",
                ".PS",
                ".PSD",
                ".RTF",
                ".TIF",
                ".TIFF",
                ".TLB",
                ".TSV",
                ".TXT",
                ".VDX",
                ".VSD",
                ".VSDM",
                ".VSDX",
                ".VSL",
                ".VSLM",
                ".VSS",
                ".VSSM",
                ".VST",
                ".VSTM",
                ".VSX",
                ".VSXM",
                ".VTX",
                ".VTXM",
                ".XHT",
                ".XLS",
                ".XLSB",
                ".XLSM",
                ".XLSX",
                ".XLT",
                ".XLTM",
                ".XLTX",
                ".XML",
                ".XPS"
            };

            // Path.GetExtension keeps the leading dot and yields an empty string for a name
            // without an extension; lower-casing makes the match case-insensitive against the
            // lower-case entries.
            var logoExtensionToCheck = Path.GetExtension(fileName).ToLower();

            // For example "Report.DOCX" gives ".docx" and returns true, while "archive.zip" or
            // "README" returns false.
            return officeExtensions.Contains(logoExtensionToCheck);
        }
    }
}
