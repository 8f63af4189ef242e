using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using FieldType = Microsoft.SharePoint.Client.FieldType;
using List = Microsoft.SharePoint.Client.List;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    /// <summary>
    /// Resolves and prepares the target document libraries on one site; Initialise must run before
    /// the other members.
    /// </summary>
    public interface ISharePointLibraryManager
    {
        /// <summary>
        ///     Initializes the specified site URL.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        void Initialise(string siteUrl);

        /// <summary>
        ///     Checks the create required fields.
        /// </summary>
        /// <param name="listUniqueId">The list unique identifier.</param>
        void CheckCreateRequiredFields(Guid listUniqueId);

        /// <summary>
        ///     Checks the create custom field.
        /// </summary>
        /// <param name="documentListUniqueId">The document list unique identifier.</param>
        /// <param name="internalSharePointListField">The internal share point list field.</param>
        void CheckCreateCustomField(
            Guid documentListUniqueId,
            InternalSharePointListField internalSharePointListField);

        /// <summary>
        ///     Gets the list unique identifier.
        /// </summary>
        /// <param name="isSitesMigration">if set to <c>true</c> [is sites migration].</param>
        /// <param name="libraryTitle">The library title.</param>
        InternalSharePointList GetListUniqueId(bool isSitesMigration, string libraryTitle);

        /// <summary>
        ///     Sets up library.
        /// </summary>
        /// <param name="libraryIdTitle">The library identifier title.</param>
        /// <param name="teamSiteDocumentLibraryTitle">The team site document library title.</param>
        InternalSharePointList SetUpLibrary(
            SharePointDocumentLibrary libraryIdTitle,
            string teamSiteDocumentLibraryTitle);

        /// <summary>
        ///     Gets the site lists.
        /// </summary>
        Dictionary<Guid, InternalSharePointList> SiteLists { get; }

        /// <summary>
        ///     Gets the field name type.
        /// </summary>
        Dictionary<string, string> FieldNameType { get; }

        /// <summary>
        ///     This function returns list from clientContext library on which it is initialized (via Initialise function above)
        /// </summary>
        /// <param name="libraryTitle">Source list title</param>
        InternalSharePointList GetListUniqueIdByTitle(string libraryTitle);
    }
}
