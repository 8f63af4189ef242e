/*
 * Keeps a cache of the site's lists, keyed by list id, and uses it to pick, retag or create the
 * document library a migration writes into, and to add migration columns to that library.
 * Initialise must run first. It stores the site URL that every later `_oneDriveCsom` call uses,
 * and it fills `SiteLists`. `SetUpLibrary`, `CreateDocumentLibrary` and the field methods write
 * their results back into `SiteLists`, so later lookups see new libraries and columns without
 * reading the site again. `FieldNameType` collects the name and type of each custom column that
 * was found or created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Properties;
using NLog;

namespace mireza.Migration.SharePoint.Common
{
    public partial class SharePointLibraryManager : ISharePointLibraryManager
    {
        private readonly IOneDriveCsom _oneDriveCsom;
        private readonly UserConfiguration _userConfiguration;
        private readonly IUserStatistics _userStatistics;
        private readonly Configuration _configuration;
        /// <summary>
        /// List cache keyed by list `Id`. After each properties update, the entry is replaced with
        /// the list object returned by the server call.
        /// </summary>
        private readonly Dictionary<Guid, InternalSharePointList> _siteLists = new Dictionary<Guid, InternalSharePointList>();
        private string _siteUrl;
        /// <summary>
        /// Only `CheckCreateCustomField` fills this map. The first type recorded for a name is
        /// kept, and later types for the same name are ignored.
        /// </summary>
        private readonly Dictionary<string, string> _fieldNameType;

        public SharePointLibraryManager(Configuration configuration, IUserStatistics userStatistics, UserConfiguration userConfiguration, IOneDriveCsom oneDriveCsom)
        {
            _configuration = configuration;
            _userStatistics = userStatistics;
            _userConfiguration = userConfiguration;
            _oneDriveCsom = oneDriveCsom;
            _fieldNameType = new Dictionary<string, string>();
        }
        private static readonly Logger Logger = LogManager.GetLogger("Common");

        public Dictionary<string, string> FieldNameType => _fieldNameType;

        public Dictionary<Guid, InternalSharePointList> SiteLists => _siteLists;

        /// <summary>
        /// The four columns are created in this order. `CheckCreateRequiredField` rethrows its
        /// errors, so a failure on one column stops the columns after it from being created.
        /// </summary>
        public void CheckCreateRequiredFields(Guid listUniqueId)
        {
            CheckCreateRequiredField("CloudmigrationFilePathRel", listUniqueId);
            CheckCreateRequiredField("CloudmigrationJobId", listUniqueId);
            CheckCreateRequiredField("CloudmigrationThumbnailUrlUnc", listUniqueId);
            CheckCreateRequiredField("CloudmigrationThumbnailEven", listUniqueId);
        }

        /// <summary>
        /// The branches match differently. For non-sites migrations, `libraryTitle` is ignored and
        /// the first list whose `EntityTypeName` is `OneNote_Landing_Page_Item` is returned. For
        /// sites migrations, the title must match exactly, including case. If nothing matches, the
        /// method logs and throws.
        /// </summary>
        public InternalSharePointList GetListUniqueId(bool isSitesMigration, string libraryTitle)
        {
            var searchKey = libraryTitle;

            var matchLibraryTitle = !isSitesMigration
                ? SiteLists.FirstOrDefault(ls => ls.Value.EntityTypeName != null && ls.Value.EntityTypeName.Equals("OneNote_Landing_Page_Item")).Value
                : SiteLists.FirstOrDefault(ls => ls.Value.Title.Equals(searchKey)).Value;

            if (matchLibraryTitle != null)
                return matchLibraryTitle;

            // Every cached title is joined with ";" so the log shows what was available when the
            // lookup failed.
            Logger.Warn("Library '{0}' not found on SharePoint. Library found {1}", searchKey, string.Join(";", SiteLists.Select(ls => ls.Value?.Title)));
            throw new Exception("Source document library '" + searchKey + "' not found");
        }

        public InternalSharePointList GetListUniqueIdByTitle(string libraryTitle)
        {
            // Unlike `GetListUniqueId`, this lookup ignores case, so "documents" matches a list
            // titled "Documents".
            var internalSharePointList = SiteLists.FirstOrDefault(x => libraryTitle.Equals(x.Value.Title, StringComparison.OrdinalIgnoreCase)).Value;

            if (internalSharePointList == null)
                throw new Exception("Target list not found");

            return internalSharePointList;
        }

        /// <summary>
        /// Calling this again adds only ids that are not cached yet. Entries already in
        /// `SiteLists`, including ones updated by `SetUpLibrary`, are kept as they are.
        /// </summary>
        public void Initialise(string siteUrl)
        {
            ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            _siteUrl = siteUrl;

            var allLists = _oneDriveCsom.ReadListProperties(_siteUrl, true, true);
            foreach (var internalSharePointList in allLists)
            {
                if (!SiteLists.ContainsKey(internalSharePointList.Id))
                {
                    SiteLists.Add(internalSharePointList.Id, internalSharePointList);
                }
            }
        }

        /// <summary>
        /// Chooses the target library in this order: the team-site default from
        /// `GetDefaultLibrary`; for public folders, a list fetched by title or a newly created one;
        /// for a default source library, the oldest personal-site document library; the oldest
        /// cached list with the same title, ignoring case; otherwise a new library. Except for a
        /// public-folder list found by title, the chosen list gets `CloudmigrationLibraryUniqueId`
        /// set to the source `Id`, and its cache entry is replaced.
        /// </summary>
        public InternalSharePointList SetUpLibrary(SharePointDocumentLibrary libraryIdTitle, string teamSiteDocumentLibraryTitle)
        {
            ThrowIf.Argument.IsNull(libraryIdTitle, nameof(libraryIdTitle));

            Logger.Debug("LibraryIdTitle {0} LibraryUniqueId {1}", libraryIdTitle.Name, libraryIdTitle.Id);

            var defaultLibrary = GetDefaultLibrary();
            // Overwrites `Name` on the caller's object before any branch runs, so the title
            // lookups, the creation and the caller all see the resolved name.
            libraryIdTitle.Name = GetLibraryName(libraryIdTitle, teamSiteDocumentLibraryTitle);

            if (defaultLibrary == null)
            {
                if (_userConfiguration.ObjectType == UserType.PublicFolder)
                {
                    // This branch asks the server directly instead of using the cache. A list
                    // found this way is returned without the id property update and is not added
                    // to `SiteLists`.
                    defaultLibrary = _oneDriveCsom.GetListByTitle(_siteUrl, libraryIdTitle.Name, true, false) ?? CreateDocumentLibrary(libraryIdTitle, null);
                }
                else if (SiteLists.Any(x => x.Value.BaseTemplate == (int)Microsoft.SharePoint.Client.ListTemplateType.MySiteDocumentLibrary && libraryIdTitle.IsDefault))
                {
                    // Ordering by `Created` picks the oldest matching library when there are
                    // several.
                    defaultLibrary = SiteLists.OrderBy(x => x.Value.Created).FirstOrDefault(x => x.Value.BaseTemplate == (int)Microsoft.SharePoint.Client.ListTemplateType.MySiteDocumentLibrary).Value;

                    if (defaultLibrary == null)
                        throw new Exception("No default library found");

                    Logger.Debug("No existing default document found. Converting default library {0} into real {1} {2}", defaultLibrary.Title, libraryIdTitle.Name, libraryIdTitle.Id);

                    defaultLibrary = _oneDriveCsom.UpdateListProperties(_siteUrl, libraryIdTitle, defaultLibrary.Id, 0, new Dictionary<string, string> { { "CloudmigrationLibraryUniqueId", libraryIdTitle.Id } }, true, false);

                    // The cache entry is keyed by the `Id` of the returned list, so it replaces
                    // the entry that was found.
                    SiteLists[defaultLibrary.Id] = defaultLibrary;
                }
                else if (SiteLists.Any(x => x.Value.Title.Equals(libraryIdTitle.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    Logger.Debug("Library {0} {1} already exists, updating metadata", libraryIdTitle.Name, libraryIdTitle.Id);

                    defaultLibrary = SiteLists.OrderBy(x => x.Value.Created).FirstOrDefault(x => x.Value.Title.Equals(libraryIdTitle.Name, StringComparison.InvariantCultureIgnoreCase)).Value;

                    if (defaultLibrary == null)
                        throw new Exception("Document library not found");

                    defaultLibrary = _oneDriveCsom.UpdateListProperties(_siteUrl, libraryIdTitle, defaultLibrary.Id, 0, new Dictionary<string, string> { { "CloudmigrationLibraryUniqueId", libraryIdTitle.Id } }, true, false);

                    SiteLists[defaultLibrary.Id] = defaultLibrary;
                }
                else
                {
                    defaultLibrary = CreateDocumentLibrary(libraryIdTitle, null);
                }
            }
            else
            {
                Logger.Debug("Existing library {0} found {1}, uploading into it {2} {3}", libraryIdTitle.Name, defaultLibrary.Title, libraryIdTitle.Id, defaultLibrary.Id);

                defaultLibrary = _oneDriveCsom.UpdateListProperties(_siteUrl, libraryIdTitle, defaultLibrary.Id, 0, new Dictionary<string, string> { { "CloudmigrationLibraryUniqueId", libraryIdTitle.Id } }, true, false);

                SiteLists[defaultLibrary.Id] = defaultLibrary;
            }
            return defaultLibrary;
        }

        /// <summary>
        /// Example: a default source library on a team site with `documentLibraryTitle` "Documents"
        /// resolves to "Documents". For the `User` object type, or for a non-default library, the
        /// method returns `l.Name` unchanged.
        /// </summary>
        private string GetLibraryName(SharePointDocumentLibrary l, string documentLibraryTitle)
        {
            if (l.IsDefault && _userConfiguration.ObjectType != UserType.User)
            {
                return documentLibraryTitle;
            }

            return l.Name;
        }

        /// <summary>
        /// Returns early when the cached list already has the column. Otherwise it creates a note
        /// column from `NoteFieldSchema` and records the name in the cache, so a repeat call skips
        /// the server.
        /// </summary>
        private void CheckCreateRequiredField(string fieldPRelatvaFile, Guid listUniqueId)
        {
            try
            {
                if (SiteLists.ContainsKey(listUniqueId) && SiteLists[listUniqueId].Fields.Contains(fieldPRelatvaFile))
                {
                    Logger.Debug("SharePoint library with UniqueId '{0}' contains field {1}", listUniqueId, fieldPRelatvaFile);
                    return;
                }
                var fieldSchema = SharePointHelper.NoteFieldSchema(fieldPRelatvaFile);

                _oneDriveCsom.CreateListFieldFromXml(_siteUrl, fieldPRelatvaFile, listUniqueId, fieldSchema, false);

                SiteLists[listUniqueId].Fields.Add(fieldPRelatvaFile);
            }
            catch (Exception ex)
            {
                // The message prefix is fixed text. The actual cause is in `ex.Message` and the
                // logged exception.
                Logger.Warn(ex, "{0}: cannot set field {1} : {2}", "There are reserved characters in field", fieldPRelatvaFile, ex.Message);
                // A bare `throw` keeps the original stack trace, and the caller
                // (`CheckCreateRequiredFields`) stops there.
                throw;
            }
        }

        /// <summary>
        /// Unlike the required fields, errors here are not rethrown. Every outcome is passed to
        /// ReportFieldStatus with a 201, 200 or 500 code and a status text, so one bad column does
        /// not stop the others.
        /// </summary>
        public void CheckCreateCustomField(Guid documentListUniqueId, InternalSharePointListField internalSharePointListField)
        {
            ThrowIf.Argument.IsEmpty(documentListUniqueId, nameof(documentListUniqueId));
            ThrowIf.Argument.IsNull(internalSharePointListField, nameof(internalSharePointListField));

            try
            {
                // A column already in the cache is reported with code 201 and its incoming `Id`,
                // and nothing is sent to the server.
                if (SiteLists.ContainsKey(documentListUniqueId) && SiteLists[documentListUniqueId].Fields.Contains(internalSharePointListField.Name))
                {
                    if (!FieldNameType.ContainsKey(internalSharePointListField.Name))
                    {
                        FieldNameType.Add(internalSharePointListField.Name, internalSharePointListField.Type);
                    }
                    Logger.Trace("SharePoint library with UniqueId '{0}' contains field {1}", documentListUniqueId, internalSharePointListField.Name);

                    ReportFieldStatus(internalSharePointListField.Id, internalSharePointListField.DisplayName, 201, "FieldArleadyExists");

                    return;
                }
                // A fresh id is assigned before the schema is built, so the schema and the
                // ReportFieldStatus report carry the same id. An existing field is reported with its incoming Id
                // instead.
                internalSharePointListField.Id = Guid.NewGuid().ToString();
                var fieldSchema = SharePointHelper.FieldSchema(internalSharePointListField);

                _oneDriveCsom.CreateListFieldFromXml(_siteUrl, internalSharePointListField.Name, documentListUniqueId, fieldSchema, false);
                // The type is recorded only after creation succeeds, so a failed column never
                // appears in `FieldNameType`.
                if (!FieldNameType.ContainsKey(internalSharePointListField.Name))
                {
                    FieldNameType.Add(internalSharePointListField.Name, internalSharePointListField.Type);
                }
                // Adding the name to the cache makes a second call for the same column take the
                // 201 path.
                SiteLists[documentListUniqueId].Fields.Add(internalSharePointListField.Name);

                ReportFieldStatus(internalSharePointListField.Id, internalSharePointListField.DisplayName, 200, "FieldCreated");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "{0}: cannot set field {1} : {2}", "There are reserved characters in field", internalSharePointListField.Name, ex.Message);
                // If the failure happened after the new `Guid` was assigned, the 500 report
                // carries that new id rather than the incoming one.
                ReportFieldStatus(internalSharePointListField.Id, internalSharePointListField.DisplayName, 500, "FieldCreatingError");
            }
        }

        private InternalSharePointList CreateDocumentLibrary(SharePointDocumentLibrary libraryIdTitle, SharePointDocumentLibrary defaultLibraryIdTitle)
        {
            Logger.Debug("Creating document library with title '{0}' UniqueId '{1}'", libraryIdTitle.Name, libraryIdTitle.Id);

            // The current status is saved so it can be put back after the temporary "Creating
            // document library" message.
            var existingMessage = _userStatistics.Status;
            _userStatistics.UpdateStatus("Creating document library " + libraryIdTitle.Name + " if not exists", MigrationState.InProgress);
            var uniqueId = _oneDriveCsom.CreateDocumentLibrary(_siteUrl, libraryIdTitle.Name, true, false);
            if (uniqueId == null)
            {
                throw new Exception(Strings.LibraryCreationFailedPossibleCauseAreAlreadyInUseByOtherMigration);
            }

            _userStatistics.UpdateStatus(existingMessage, MigrationState.InProgress);

            Logger.Debug("Document library {0} UniqueId {1} created successfully for {2} {3} ", uniqueId.Title, uniqueId.Id, libraryIdTitle.Name, libraryIdTitle.Id);
            // When a second library is passed, its `Id` is the one stamped on the new list.
            // `SetUpLibrary` passes null, so there the new library gets its own source id.
            if (defaultLibraryIdTitle != null)
            {
                libraryIdTitle = defaultLibraryIdTitle;
            }
            // A null result from the property update is treated as a failure, in the same way as a
            // null result from creation.
            var existingProperties = _oneDriveCsom.UpdateListProperties(_siteUrl, libraryIdTitle, uniqueId.Id, 0, new Dictionary<string, string> { { "CloudmigrationLibraryUniqueId", libraryIdTitle.Id } }, true, false);

            if (existingProperties == null)
            {
                throw new Exception(Strings.LibraryUpdateFailedPossibleCauseAreAlreadyInUseByOtherMigration);
            }
            // save the id and title
            SiteLists[existingProperties.Id] = existingProperties;

            return existingProperties;
        }

        /// <summary>
        /// Applies only to team sites whose `DocumentsPath` holds exactly one non-empty entry.
        /// Example: "Shared;" splits to one entry and qualifies, while "A;B" splits to two and the
        /// method returns null. A qualifying site must have a cached list titled like `GivenName`,
        /// otherwise the method throws.
        /// </summary>
        private InternalSharePointList GetDefaultLibrary()
        {
            var documentsPath = _userConfiguration.DocumentsPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length == 1 && _userConfiguration.ObjectType == UserType.TeamSite;
            if (!documentsPath) return null;

            var defaultLibrary = SiteLists.FirstOrDefault(IsDefaultLibraryTitle).Value;
            if (defaultLibrary == null)
                throw new Exception("Cannot get default document library for " + _userConfiguration.GivenName + " site, maybe there is no library present");
            return defaultLibrary;
        }

        /// <summary>
        /// Compares the site's `GivenName` with each list title, ignoring case under the invariant
        /// culture.
        /// </summary>
        bool IsDefaultLibraryTitle(KeyValuePair<Guid, InternalSharePointList> ls)
        {
            return _userConfiguration.GivenName.Equals(ls.Value.Title , StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
