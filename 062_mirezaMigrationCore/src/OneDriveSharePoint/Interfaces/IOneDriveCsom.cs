/*
 * Declares the CSOM operations against SharePoint and OneDrive sites. They cover lists, libraries,
 * folders and files, users and groups, sharing and permissions, site creation, and migration or
 * asynchronous read jobs that take Azure container and queue URIs. Most members take a site URL
 * first and end with a retryCount that defaults to zero, so callers can leave it out. A few take
 * one argument object instead. UpdateListProperties and GetItemRoleAssignments take retryCount as
 * a required positional argument. The Csom alias qualifies ProvisionedMigrationQueueInfoCsom and
 * SitePropertiesCsom to the Core.OneDriveSharePoint.Csom namespace.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core.Interfaces;
using Csom = mireza.Migration.Core.OneDriveSharePoint.Csom;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IOneDriveCsom
    {
        Csom.ProvisionedMigrationQueueInfoCsom ProvisionMigrationQueue(string siteUrl, int retryCount = 0);
        /// <summary>
        /// Same arguments as CreateMigrationJob plus an AES-256-CBC key string, and it also returns
        /// a Guid. The target web is given by Guid, followed by three Azure URIs: source container,
        /// manifest container and report queue.
        /// </summary>
        Guid CreateMigrationJobEncrypted(string siteUrl, Guid webId, string azureContainerSourceUri, string azureContainerManifestUri, string azureQueueReportUri, string aEs256CbcKey, int retryCount = 0);
        List<GroupCsom> GetSiteSharePointGroups(string siteUrl, int retryCount = 0);
        List<UserCsom> GetSiteUsers(string siteUrl, int retryCount = 0);
        /// <summary>
        /// Targets a single list by listUrl. CreateSpAsyncReadJobWithMultiUrl takes an array of
        /// folder URLs in that position and otherwise has the same trailing arguments.
        /// </summary>
        Guid CreateSpReadJobStartChangeToken(string siteUrl, string listUrl, AsyncReadOptionsCsom asyncReadOptionsCsom, string azureContainerManifestUri, string azureQueueReportUri, string aes256CbcKey,
            int retryCount = 0);
        string GetSiteIdByUrl(string siteUrl, int retryCount = 0);
        IMigrationApiConfiguration GetMigrationApiConfiguration(string siteUrl, string documentLibraryName, int retryCount = 0);
        Guid CreateMigrationJob(string siteUrl, Guid webId, string azureContainerSourceUri,
            string azureContainerManifestUri, string azureQueueReportUri, int retryCount = 0);
        ProvisionedMigrationContainersInfoCsom ProvisionMigrationContainers(string siteUrl, int retryCount = 0);
        /// <summary>
        /// All inputs travel in one parameter object, and there is no retryCount.
        /// </summary>
        void ApplySharingLinks(ApplySharingLinkParameters parameters);
        List<Csom.SitePropertiesCsom> GetSiteCollections(string siteUrl, int retryCount = 0);
        /// <summary>
        /// isFolder tells whether serverRelativePath names a folder or a file. There is no
        /// retryCount here.
        /// </summary>
        void ResetRoleInheritance(string siteUrl, string serverRelativePath, bool isFolder);
        SharingResultCsom UnShareObject(string siteUrl, string urlToDocument, int retryCount = 0);
        /// <summary>
        /// The whole list of email addresses resolves to a single returned string, not one value
        /// per address.
        /// </summary>
        string ResolvePeoplePickerValueForEmail(string siteUrl, List<string> emailAddresses, int retryCount = 0);
        /// <summary>
        /// groupId defaults to 0 and comes before retryCount, so a caller that passes retryCount
        /// positionally must also pass groupId.
        /// </summary>
        SharingResultCsom ShareObject(string siteUrl, string roleValue, string peoplePickerInput, string urlToDocument, int groupId = 0, int retryCount = 0);
        /// <summary>
        /// addAsAdmin chooses whether adminAccount is added or removed, and the admin URL is passed
        /// separately from siteUrl.
        /// </summary>
        bool AddRemoveAdministrator(string siteUrl, string adminAccount, bool addAsAdmin, string sharePointAdminUrl, int retryCount = 0);
        bool CheckSubSiteExists(string siteParentUrl, string webUrl, int retryCount = 0);
        /// <summary>
        /// Every member here that returns InternalSharePointList, or a list of them, carries the
        /// getAllFields and getSchemaXml flags. CreateSharePointList also adds isHidden and a
        /// numeric templateType.
        /// </summary>
        InternalSharePointList CreateDocumentLibrary(string siteUrl, string libraryTitle, bool getAllFields, bool getSchemaXml, int retryCount = 0);
        InternalSharePointList CreateSharePointList(string siteUrl, string listTitle, bool isHidden, int templateType, bool getAllFields, bool getSchemaXml, int retryCount = 0);
        /// <summary>
        /// document and both user principal ids default to null, so a folder can be requested from
        /// its path alone.
        /// </summary>
        FolderCsom CreateFolder(string siteUrl, string folderPathToCreate, InternalDocument document = null, string userPrincipalIdEditor = null, string userPrincipalIdAuthor = null, int retryCount = 0);
        /// <summary>
        /// tempFile also appears on GetSharePointOnPremiseFileStream and on the REST stream read
        /// alongside the document.
        /// </summary>
        System.IO.Stream DownloadFileFromSharePoint(string siteUrl, InternalDocument document, UserType userType, string tempFile, int retryCount = 0);
        void CreateListFieldFromXml(string siteUrl, string title, Guid listUniqueId, string fieldXml, bool addToDefaultView, int retryCount = 0);
        /// <summary>
        /// Takes one tenant admin URL and an array of email ids in a single call.
        /// </summary>
        void CreatePersonalSiteEnqueueBulk(string tenantAdminUrl, string[] emailIDs, int retryCount = 0);
        void CreateSubTeamSite(string siteUrl, ISharePointTeamSiteImport siteDetail, int retryCount = 0);
        void CreateTeamSite(string adminUrl, string siteUrl, string siteName, string ownerEmail, int retryCount = 0);
        void DeleteListItem(string siteUrl, Guid listUniqueId, int itemId, int retryCount = 0);
        bool FieldExists(string siteUrl, Guid listUniqueId, string internalName, Guid fieldId, int retryCount = 0);
        /// <summary>
        /// Returns void, so any result has to come back through the argument object.
        /// includeDescriptionColumn defaults to true.
        /// </summary>
        void GetAllFilesFolders(GetAllLibraryItemsArgs getAllLibraryItemsArgs, bool includeDescriptionColumn = true);
        SharedWithDetail GetCurrentAcls(string siteUrl, Guid listUniqueId, int itemId, bool isFolder, int retryCount = 0);
        InternalSharePointList GetListByTitle(string siteUrl, string listTitle, bool getAllFields, bool getSchemaXml, int retryCount = 0);
        List<InternalSharePointList> GetLists(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0);
        uint GetMaxItemsPerThrottledOperation(string siteUrl, int retryCount = 0);
        PersonPropertiesCsom GetOneDrive(string siteUrl, string targetUser, int retryCount = 0);
        string GetPersonPropertiesFromEmail(string siteUrl, string email, int retryCount = 0);
        WebCsom GetSiteDetails(string siteUrl, int retryCount = 0);
        /// <summary>
        /// Returns void and takes the caller's string-keyed dictionary as the place for subsites.
        /// addBaseUrl defaults to true.
        /// </summary>
        void GetSubSiteCollections(string siteUrl, Dictionary<string, ISharePointTeamSiteExport> subSiteCollections, bool addBaseUrl = true, int retryCount = 0);
        List<PersonPropertiesCsom> GetUsers(string siteUrl, int retryCount = 0);
        bool IsAuthorised(string siteUrl, int retryCount = 0);
        bool IsSiteAdmin(string siteUrl, int retryCount = 0);
        List<InternalSharePointList> ReadListProperties(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0);
        /// <summary>
        /// retryCount is required here and sits before listProperties, so every caller supplies it.
        /// listProperties maps string keys to string values.
        /// </summary>
        InternalSharePointList UpdateListProperties(string siteUrl, SharePointDocumentLibrary libraryIdTitle, Guid listId, int retryCount, Dictionary<string, string> listProperties,
            bool getAllFields, bool getSchemaXml);
        /// <summary>
        /// Takes both an already open incoming stream and a streamGetter, plus an uploadId Guid and
        /// the absolute file path.
        /// </summary>
        FileCsom UploadFileChunk(string siteUrl, InternalDocument document, System.IO.Stream incomingStream, IDisposableSourceStream streamGetter, string fileAbsolutePath, Guid uploadId,
            string userPrincipalIdEditor,string userPrincipalIdAuthor, int retryCount = 0);
        int EnsureUser(string siteUrl, string input, int retryCount = 0);
        Guid CreateSpAsyncReadJobWithMultiUrl(string siteUrl, string[] folderUrls, AsyncReadOptionsCsom asyncReadOptionsCsom, string azureContainerManifestUri, string azureQueueReportUri,
            string aes256CbcKey, int retryCount = 0);
        /// <summary>
        /// listId is nullable, so it can be passed as null.
        /// </summary>
        Dictionary<string, int> GetSmTotalFileCounts(string siteUrl, string serverRelativeFolderUrl, Guid? listId, int retryCount = 0);
        /// <summary>
        /// retryCount and the nullable listItemId have no defaults, so both must be passed.
        /// </summary>
        List<SharePointRoleAssignment> GetItemRoleAssignments(string siteUrl,Guid listId,Guid listItemUniqueId, int retryCount, int? listItemId);
        /// <summary>
        /// Has no retryCount.
        /// </summary>
        ItemReportOptions GetItemReportOptions(string siteUrl, string itemUrl, Guid listItemUniqueId, Guid listId, int? listItemId);
        System.IO.Stream GetSharePointOnPremiseFileStream(InternalDocument document, string siteUrl, string tempFile,int retryCount = 0);
        (List<SharePointRoleAssignment> fileSection,ObjectSharingSettings sharing,bool hasUniqueAces) GetAllItemPermissions(Guid uniqueId, int listItemId, Guid listUniqueId, string siteUrl, string itemUrl);

        /// <summary>
        /// Takes the same GetItemArgs as ProcessItemByPath. Neither has a retryCount.
        /// </summary>
        InternalSharePointItem ProcessItemById(GetItemArgs getItemArgs);
        InternalSharePointItem ProcessItemByPath(GetItemArgs getItemArgs);

        /// <summary>
        /// Each inner list holds one item's name/value string pairs. updateExisting defaults to
        /// false.
        /// </summary>
        void BulkInsertListItems(string siteUrl,Guid listId, List<List<KeyValuePair<string, string>>> listItemNameValuePairs,
            bool updateExisting = false, int retryCount = 0);
        /// <summary>
        /// orderBy defaults to "ID", and columns names the fields to read.
        /// </summary>
        List<CustomListItem> ReadListItems(string siteUrl,Guid listId, List<string> columns, string orderBy = "ID",int retryCount = 0);
    }
}
