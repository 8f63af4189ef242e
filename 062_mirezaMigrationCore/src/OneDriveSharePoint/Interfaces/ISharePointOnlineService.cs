/*
 * Contract for writing into a SharePoint Online library. Initialise or InitialiseLibrary prepares
 * the target, FolderMap and ImportFolders handle folders, ImportFile uploads documents, and
 * PostImport and CloseBatch finish the work. The target list id and a Guid-keyed dictionary of
 * site lists are exposed as properties.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface ISharePointOnlineService
    {
        void FolderMap(Dictionary<string, InternalDocument> folderMap);
        Guid DocumentListUniqueId { get; }
        Dictionary<Guid, InternalSharePointList> SiteLists { get; }
        /// <summary>
        /// isBatch and throwException both default to false. The two-argument overload below takes
        /// only the document and the upload list.
        /// </summary>
        void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments, DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash refreshFileHash, bool isBatch = false, bool throwException = false);
        void ImportFolders();
        void Initialise(bool isSitesMigration,bool isGoogleSharedDrive);
        void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive);
        void PostImport();
        void TestConnections();
        void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments);
        void ProcessSiteMetadata(InternalSharePointListField internalSharePointListField, string fieldId);
        bool CloseBatch();
    }
}
