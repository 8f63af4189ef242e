/*
 * Reads permissions, sharing settings and list items from SharePoint through CSOM, maps them into
 * the migration's item types, and writes migration metadata back onto uploaded list items. Each
 * public entry point opens its own authenticated ClientContext, queues loads, runs ExecuteQuery
 * and hands the loaded objects to mapping helpers; the private helpers reuse the caller's context.
 * Every remote call follows one retry pattern: on failure it calls HandleServerException, recurses
 * with the retry counter raised by one until it reaches configurationResolver.RetryCount, and then
 * throws the result of CreateMigrationException. The on-premise setting decides whether items are
 * addressed by their integer list item id or by their unique id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.OneDriveSharePoint;
using static mireza.Migration.Core.OneDriveSharePoint.Delegates;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using Microsoft.SharePoint.ApplicationPages.ClientPickerQuery;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using MoreLinq;
using NLog;
using PrincipalType = Microsoft.SharePoint.Client.Utilities.PrincipalType;

internal sealed partial class OneDriveCsomClient : SharePointRequestBase, IOneDriveCsom
{
    /// <summary>
    /// Fetches an item's role assignments, using the integer id when listItemId has a value and the
    /// unique id otherwise. Retries recurse with retry raised by one. With RetryCount 3, the calls
    /// run with retry 0, 1, 2 and 3, and a failure on the call with retry 3 throws, so at most four
    /// attempts are made.
    /// </summary>
    private List<RoleAssignment> GetRoleAssignmentsWithRetry(
        ClientContext ctx,
        List sharepointList,
        Guid uniqueItemId,
        int retry,
        int? listItemId)
    {
        // Load the item
        List<RoleAssignment> result;

        try
        {
            var item = listItemId.HasValue
                ? sharepointList.GetItemById(listItemId.Value)
                : sharepointList.GetItemByUniqueId(uniqueItemId);

            // Member and RoleDefinitionBindings are included in the same request so that later
            // mapping can read who holds which role without another round trip; the LoadQuery
            // result only holds data once ExecuteQuery has run.
            var roleAssignments = ctx.LoadQuery(item.RoleAssignments.Include(
                roleMember => roleMember.Member,
                roleBinding2 => roleBinding2.RoleDefinitionBindings));
            ctx.ExecuteQuery();
            result = roleAssignments.ToList();
        }
        catch (Exception ex)
        {
            HandleServerException(ex);
            if (retry < configurationResolver.RetryCount)
            {
                retry++;

                // Only web-level failures get the extra handling with the site URL and attempt
                // number; other exceptions are retried directly.
                if (ex is WebException webException)
                {
                    HandleWebException(ctx.Url, retry, webException);
                }

                result = GetRoleAssignmentsWithRetry(ctx, sharepointList, uniqueItemId, retry, listItemId);
            }
            else
            {
                throw CreateMigrationException(ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Maps every item of one loaded batch with its permissions, then adds the batch size to the
    /// running pendingCount and reports it. Because pendingCount is a field, the total carries
    /// across batches: two batches of 100 items report "100 items processed" and then "200 items
    /// processed".
    /// </summary>
    private void UpdateListItemsStatus(
        Guid listId,
        IUserStatistics statistics,
        ClientContext ctx,
        List sharepointList,
        ListItemCollection listItemCollection,
        string siteUrl,
        SharePointDocumentLibrary sharePointDocumentLibrary,
        string listServerRelativeUrl,
        string googleFolder,
        List<string> reportUsers)
    {
        foreach (var item in listItemCollection)
        {
            MapListItemWithPermissions(listId, ctx, sharepointList, siteUrl, sharePointDocumentLibrary,
                listServerRelativeUrl, googleFolder, item, reportUsers);
        }

        // Without a statistics sink the items are still mapped; only the progress count and the
        // status update are skipped.
        if (statistics == null)
        {
            return;
        }

        pendingCount += listItemCollection.Count;
        statistics.UpdateStatus(
            string.Format("Library {0}: {1} items processed", sharePointDocumentLibrary.Name, pendingCount),
            MigrationState.InProgress);
    }

    /// <summary>
    /// Loads the role assignments and sharing settings for one list item in a fresh context,
    /// starting the retry count at 0. The third tuple element is filled from the itemFound flag
    /// returned by the lookup.
    /// </summary>
    public (List<SharePointRoleAssignment> fileSection, mireza.Migration.Core.ObjectSharingSettings sharing, bool
        hasUniqueAces) GetAllItemPermissions(
            Guid unsharedSiteId,
            int listItemId,
            Guid uniqueListId,
            string siteUrl,
            string userId)
    {
        using (var ctx = GetAuthenticatedContext(siteUrl))
        {
            var list = ctx.Web.Lists.GetById(uniqueListId);

            var roleAssignmentsAndItemResult = GetRoleAssignmentsForItem(
                ctx,
                list,
                unsharedSiteId,
                0,
                listItemId);
            var roleAssignments = roleAssignmentsAndItemResult.roleAssignments;
            var itemFound = roleAssignmentsAndItemResult.itemFound;

            // Get Sharing information
            var objectSharingSettings = GetObjectSharingSettings(roleAssignments, ctx, listItemId, uniqueListId, userId);

            return (OneDriveHelper.RoleAssignments(roleAssignments), objectSharingSettings, itemFound);
        }
    }

    /// <summary>
    /// Loads role assignments and sharing settings only for items with unique permissions; items
    /// that inherit are mapped with both left null.
    /// </summary>
    private InternalSharePointItem MapListItemWithPermissions(
        Guid unsharedSiteId,
        ClientContext ctx,
        List sharepointList,
        string siteUrl,
        SharePointDocumentLibrary sharePointDocumentLibrary,
        string listServerRelativeUrl,
        string googleFolder,
        ListItem item,
        List<string> reportUsers)
    {
        List<RoleAssignment> roleAssignments = null;
        mireza.Migration.Core.ObjectSharingSettings objectSharingSettings = null;

        if (HasUniqueItemRoleAssignments(item))
        {
            int? listItemId = null;

            // On premise the item is looked up by its integer id; online, listItemId stays null,
            // so GetRoleAssignmentsWithRetry falls back to the document unique id column.
            if (configurationResolver.IsSharePointOnPremise)
            {
                listItemId = item.Id;
            }

            roleAssignments = GetRoleAssignmentsWithRetry(
                ctx,
                sharepointList,
                new Guid(item[Constants.INTERNAL_COLUMN_DOCUMENT_UNIQUE_ID].ToString()),
                0,
                listItemId);

            objectSharingSettings = GetObjectSharingSettings(
                roleAssignments,
                ctx,
                item.Id,
                unsharedSiteId,
                item[Constants.INTERNAL_COLUMN_DOCUMENT_UNIQUE_ID].ToString());
        }

        return ListItemCsomHelper.MapSharePointItem(
            item,
            roleAssignments,
            objectSharingSettings,
            configurationResolver.Configuration,
            siteUrl,
            sharePointDocumentLibrary,
            listServerRelativeUrl,
            googleFolder,
            reportUsers);
    }

    /// <summary>
    /// Loads one list item, by integer id on premise or by unique id online, and maps it with its
    /// permissions. Retry state is kept on getItemArgs, so changes to RetryCount and
    /// IncludeDescriptionColumn remain on the caller's object after the call returns.
    /// </summary>
    public InternalSharePointItem ProcessItemById(GetItemArgs getItemArgs)
    {
        ThrowIf.Argument.IsNull(getItemArgs, "argument");

        InternalSharePointItem result;

        try
        {
            using (var ctx = GetAuthenticatedContext(getItemArgs.SiteUrl))
            {
                // A malformed list id raises a plain Exception inside the try, so it enters the
                // same retry path as server failures.
                if (!Guid.TryParse(getItemArgs.ListUniqueId, out var unsharedPanelId))
                {
                    throw new Exception("Invalid List ID");
                }

                var panel = ctx.Web.Lists.GetById(unsharedPanelId);

                var item = configurationResolver.IsSharePointOnPremise
                    ? panel.GetItemById(getItemArgs.ListItemId)
                    : panel.GetItemByUniqueId(getItemArgs.UniqueId);

                // The load expressions include the description column only while
                // IncludeDescriptionColumn is set.
                ctx.Load(item,
                    CsomExpressionHelper.CreateListItemLoadExpressions(
                        configurationResolver.Configuration,
                        null,
                        getItemArgs.IncludeDescriptionColumn));
                ctx.ExecuteQuery();

                if (item == null)
                {
                    result = null;
                }
                else
                {
                    result = MapListItemWithPermissions(unsharedPanelId, ctx, panel,
                        getItemArgs.UserId, getItemArgs.LibraryTitle, getItemArgs.ListServerRelativeUrl,
                        getItemArgs.GoogleFolder,
                        item,
                        null);
                }
            }
        }
        catch (Exception ex)
        {
            HandleServerException(ex);

            // A "The property or method" error while the description column is requested is
            // treated as that column being unavailable; the call is repeated without it and
            // without using up a retry.
            if (ex.Message.Contains("The property or method") && getItemArgs.IncludeDescriptionColumn)
            {
                getItemArgs.IncludeDescriptionColumn = false;

                result = ProcessItemById(getItemArgs);
            }
            else if (getItemArgs.RetryCount < configurationResolver.RetryCount)
            {
                getItemArgs.RetryCount++;

                if (ex is WebException webException)
                {
                    HandleWebException(
                        getItemArgs.SiteUrl,
                        getItemArgs.RetryCount,
                        webException,
                        new List<HttpStatusCode> { HttpStatusCode.InternalServerError },
                        null,
                        getItemArgs.Statistics);
                }

                result = ProcessItemById(getItemArgs);
            }
            else
            {
                throw CreateMigrationException(ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Resolves a server-relative folder URL to the list item id behind it, stores that id in
    /// getItemArgs.ListItemId and delegates to ProcessItemById. Both methods use the same
    /// getItemArgs.RetryCount, so retries taken in either one count against the single limit.
    /// </summary>
    public InternalSharePointItem ProcessItemByPath(GetItemArgs getItemArgs)
    {
        ThrowIf.Argument.IsNull(getItemArgs, "argument");

        Folder folder;
        InternalSharePointItem result;

        try
        {
            using (var ctx = GetAuthenticatedContext(getItemArgs.SiteUrl))
            {
                // The web load is only queued here and runs together with the folder load at the
                // ExecuteQuery below.
                ctx.Load(ctx.Web);

                if (string.IsNullOrEmpty(getItemArgs.ServerRelativeFolderUrl))
                {
                    throw new SharePointExporterException("The given URL is invalid");
                }

                folder = ctx.Web.GetFolderByServerRelativeUrl(getItemArgs.ServerRelativeFolderUrl);
                // Only the id of the folder's list item is loaded, which is all ProcessItemById
                // needs.
                ctx.Load(folder, f => f.ListItemAllFields.Id);
                ctx.ExecuteQuery();

                if (folder == null)
                {
                    result = null;
                }
                else
                {
                    getItemArgs.ListItemId = folder.ListItemAllFields.Id;

                    result = ProcessItemById(getItemArgs);
                }
            }
        }
        catch (Exception ex)
        {
            // The invalid-URL exception is rethrown unchanged, so an empty folder URL fails at
            // once without retries or HandleServerException.
            if (ex is SharePointExporterException)
            {
                throw;
            }

            HandleServerException(ex);

            if (getItemArgs.RetryCount < configurationResolver.RetryCount)
            {
                getItemArgs.RetryCount++;

                if (ex is WebException webException)
                {
                    HandleWebException(
                        getItemArgs.SiteUrl,
                        getItemArgs.RetryCount,
                        webException,
                        new List<HttpStatusCode> { HttpStatusCode.InternalServerError },
                        null,
                        getItemArgs.Statistics);
                }

                result = ProcessItemByPath(getItemArgs);
            }
            else
            {
                throw CreateMigrationException(ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Walks a batch of list items for an environment scan report, turning each into an internal
    /// item and passing it to processItem. The scan stops early as soon as processItem returns
    /// true.
    /// </summary>
    private void ScanListItemsForReport(
        string siteId,
        InternalSharePointList sharepointList,
        ProcessReportItemDelegate processItem,
        SharePointScanProcessUserContext context,
        ClientContext ctx,
        List list,
        ListItemCollection listItemCollection)
    {
        ThrowIf.Argument.IsEmpty(siteId, nameof(siteId));
        ThrowIf.Argument.IsNull(sharepointList, nameof(sharepointList));
        ThrowIf.Argument.IsNull(processItem, nameof(processItem));
        ThrowIf.Argument.IsNull(context, nameof(context));
        ThrowIf.Argument.IsNull(ctx, nameof(ctx));
        ThrowIf.Argument.IsNull(list, nameof(list));
        ThrowIf.Argument.IsNull(listItemCollection, nameof(listItemCollection));

        foreach (var item in listItemCollection)
        {
            Microsoft.SharePoint.Client.ObjectSharingSettings objectSharingSettings = null;
            List<RoleAssignment> roleAssignments = null;

            // Permission data is fetched per item only when the report asks for file permissions;
            // otherwise the item is created with null role assignments and null sharing settings.
            if (context.ReportOnFilePermissions)
            {
                if (configurationResolver.Configuration.IsSharePointSharingEnabled())
                {
                    objectSharingSettings = GetObjectSharingSettingsWithRetry(ctx,
                        item[Constants.INTERNAL_COLUMN_DOCUMENT_UNIQUE_ID].ToString(), true, 0);
                }

                // && binds tighter than ||, so this reads as (on premise with an applicable
                // sharing type) or sharing enabled; it is the same test as
                // IsPermissionDataRequired.
                if (configurationResolver.IsSharePointOnPremise &&
                    configurationResolver.Configuration.SharePointOnPremiseDocumentSharingType !=
                    DocumentEmailSharingType.NotApplicable ||
                    configurationResolver.Configuration.IsSharePointSharingEnabled())
                {
                    // The integer item id is always passed here, so the lookup uses GetItemById
                    // whatever the on-premise setting is.
                    roleAssignments = GetRoleAssignmentsWithRetry(
                        ctx,
                        list,
                        new Guid(item[Constants.INTERNAL_COLUMN_DOCUMENT_UNIQUE_ID].ToString()),
                        0,
                        item.Id);
                }
            }

            // The unique-permission flag is computed for every item, even when no role assignments
            // were loaded.
            var sharePointItem = SharePointItemMapper.CreateInternalItem(
                configurationResolver.Configuration,
                roleAssignments,
                item,
                HasUniqueItemRoleAssignments(item),
                objectSharingSettings);

            if (processItem(sharepointList, sharePointItem, context))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Builds report options for one item. ObjectSharingSettings is filled only when sharing is
    /// enabled and RoleAssignments only when permission data is required, so callers can find
    /// either left at its default.
    /// </summary>
    public ItemReportOptions GetItemReportOptions(
        string siteUrl,
        string listUniqueId,
        Guid uniqueListId,
        Guid unsharedSiteId,
        int? listItemId)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));
        ThrowIf.Argument.IsNull(unsharedSiteId, nameof(unsharedSiteId));
        ThrowIf.Argument.IsNull(uniqueListId, nameof(uniqueListId));

        var options = new ItemReportOptions();

        using (var ctx = GetAuthenticatedContext(siteUrl))
        {
            if (configurationResolver.Configuration.IsSharePointSharingEnabled())
            {
                var objectSharingSettings = GetObjectSharingSettingsWithRetry(ctx, listUniqueId, true, 0);

                options.ObjectSharingSettings = new mireza.Migration.Core.ObjectSharingSettings()
                {
                    ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(objectSharingSettings)
                };
            }

            if (IsPermissionDataRequired())
            {
                // Get item
                var roleAssignments = LoadRoleAssignmentsFromContext(ctx, unsharedSiteId, uniqueListId, 0, listItemId);

                options.RoleAssignments = OneDriveHelper.RoleAssignments(roleAssignments);
            }
        }

        return options;
    }

    /// <summary>
    /// True when on premise with a document sharing type other than NotApplicable, or whenever
    /// sharing is enabled in the configuration.
    /// </summary>
    private bool IsPermissionDataRequired()
    {
        return configurationResolver.IsSharePointOnPremise &&
               configurationResolver.Configuration.SharePointOnPremiseDocumentSharingType !=
               DocumentEmailSharingType.NotApplicable ||
               configurationResolver.Configuration.IsSharePointSharingEnabled();
    }

    /// <summary>
    /// Get the SharedWithUsers along with email addresses of the users
    /// </summary>
    /// <param name="ctx">Client context</param>
    /// <param name="uniqueListId">SharePoint item</param>
    /// <param name="isFile">Is this a file</param>
    /// <param name="retry">Number of retries</param>
    private Microsoft.SharePoint.Client.ObjectSharingSettings GetObjectSharingSettingsWithRetry(
        ClientContext ctx,
        string uniqueListId,
        bool isFile,
        int retry)
    {
        // Returns null without any server call unless the migration platform is SharePoint, so
        // callers must accept a null result.
        if (configurationResolver.Configuration.MigrationPlatform != MigrationPlatformExport.SharePoint)
        {
            return null;
        }

        try
        {
            // The id is escaped before it is sent as the object URL; the unescaped and escaped
            // forms are both traced for comparison.
            var uniqueListIdEscaped = System.Uri.EscapeUriString(uniqueListId);
            logger2.Trace("Trying to get object sharing settings for {0} - escaped: {1} - file: {2}", uniqueListId,
                uniqueListIdEscaped, isFile);

            var objectSharingSettings = Web.GetObjectSharingSettings(
                ctx,
                uniqueListIdEscaped,
                0,
                isFile
            );

            // The settings object, its sharing information, the shared-with users collection and
            // the sharing permissions are queued separately so that one ExecuteQuery fills all
            // four in a single round trip.
            ctx.Load
            (
                objectSharingSettings
            );

            ctx.Load
            (
                objectSharingSettings.ObjectSharingInformation
            );

            ctx.Load
            (
                objectSharingSettings.ObjectSharingInformation.SharedWithUsersCollection
            );

            ctx.Load
            (
                objectSharingSettings.SharingPermissions
            );

            ctx.ExecuteQuery();

            return objectSharingSettings;
        }
        catch (Exception ex)
        {
            HandleServerException(ex);

            if (retry < configurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webException)
                {
                    HandleWebException(ctx.Url, retry, webException);
                }

                return GetObjectSharingSettingsWithRetry(ctx, uniqueListId, isFile, retry);
            }

            throw CreateMigrationException(ex);
        }
    }

    /// <summary>
    /// Reports whether the authenticated user is a site collection administrator. Online this comes
    /// from the user object; on premise it is read from the matching entry in the root web's site
    /// user info list.
    /// </summary>
    public bool IsSiteAdmin(string siteUrl, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            using (var ctx = GetAuthenticatedContext(siteUrl))
            {
                var currentUser = ctx.Web.CurrentUser;
                ctx.Load(currentUser);
                ctx.ExecuteQuery();

                // if we're on sharepoint online, we can get 'IsSiteAdmin' from user, otherwise we need to get the property from the site user info list
                if (configurationResolver.IsSharePointOnPremise)
                {
                    var item = ctx.Site.RootWeb.SiteUserInfoList.GetItemById(currentUser.Id);
                    ctx.Load(item);
                    ctx.ExecuteQuery();
                    // The IsSiteAdmin field is cast straight to bool, so a missing or null value
                    // throws, and that exception enters the retry path below.
                    return (bool) item["IsSiteAdmin"];
                }

                return currentUser.IsSiteAdmin;
            }
        }
        catch (Exception ex)
        {
            HandleServerException(ex);

            if (retry < configurationResolver.RetryCount)
            {
                retry++;

                if (ex is WebException webException)
                {
                    // A 401 response is turned into an UnauthorizedAccessException that tells the
                    // operator which account and site need administrator rights; it is thrown from
                    // the catch block, so it is not retried. This check runs only while retries
                    // remain, so a 401 on the final attempt goes to CreateMigrationException
                    // instead.
                    if (webException.Response != null && ((HttpWebResponse) webException.Response).StatusCode ==
                        HttpStatusCode.Unauthorized)
                    {
                        throw new UnauthorizedAccessException(
                            "Unable to access content. Please ensure '" + configurationResolver.AdminUserName +
                            "' has site collection administrator permissions on '" + siteUrl +
                            "'. Consider setting the operation user to be the Azure AD account or MelveVia Aadmconnect account");
                    }

                    HandleWebException(
                        siteUrl,
                        retry,
                        webException
                    );
                }

                return IsSiteAdmin(siteUrl, retry);
            }

            throw CreateMigrationException(ex);
        }
    }

    /// <summary>
    /// Resolves each email through the people picker and returns the raw results joined by ";"
    /// inside braces; two emails give "{r1;r2}", where each r is the string the server returned. A
    /// null or empty list returns an empty string without braces and without a server call.
    /// </summary>
    public string ResolvePeoplePickerValueForEmail(string siteUrl, List<string> emails, int retry = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

        try
        {
            if ((emails == null) || !CollectionChecks.HasItems(emails))
            {
                logger2.Trace("No email found to resolve principal name for site {0}", siteUrl);

                return string.Empty;
            }

            logger2.Trace("Trying to resolve {0} email to principal names", string.Join(";", emails));

            using (var ctx = GetAuthenticatedContext(siteUrl))
            {
                // A single parameters object is reused for all emails; only QueryString changes
                // from one iteration to the next.
                var query = new ClientPeoplePickerQueryParameters
                {
                    PrincipalSource = PrincipalSource.All,
                    PrincipalType = (PrincipalType) 31,

                    // Limits results
                    MaximumEntitySuggestions = 1,
                    AllowMultipleEntities = true,
                    AllowEmailAddresses = true,

                    // required for backwards-compatibility
                    SharePointGroupID = 0
                };

                var resolvedPrincipals = new List<string>();
                foreach (var email in emails)
                {
                    query.QueryString = email;
                    // The static utility method is invoked directly, and its string result is
                    // bound to clientResult through the query id.
                    var method = new ClientActionInvokeStaticMethod(
                        ctx,
                        "Microsoft.SharePoint.Client.Utilities.Utility",
                        "ClientPeoplePickerResolveUser",
                        new object[] { query });
                    ctx.AddQuery(method);
                    var clientResult = new ClientResult<string>();
                    ctx.AddQueryIdAndResultObject(method.Id, clientResult);
                    // Each email is sent in its own round trip, so n emails cost n ExecuteQuery
                    // calls.
                    ctx.ExecuteQuery();
                    resolvedPrincipals.Add(clientResult.Value);
                }

                var ret = string.Join(";", resolvedPrincipals);

                return "{" + ret + "}";
            }
        }
        catch (Exception exception) // We can't catch PnP.Core.SharePointRestServiceException as in migrations it's not used
        {
            HandleServerException(exception);

            if (retry < configurationResolver.RetryCount)
            {
                retry++;

                if (exception is WebException webException)
                {
                    HandleWebException(
                        siteUrl,
                        retry,
                        webException);
                }

                logger2.Warn(exception, "Retry {0} - Unable to resolve the image owner principal with error: {1}",
                    retry, exception.Message);

                // A retry starts over with the full email list, so emails already resolved before
                // the failure are resolved again.
                return this.ResolvePeoplePickerValueForEmail(siteUrl, emails, retry);
            }

            throw CreateMigrationException(exception);
        }
    }

    /// <summary>
    /// Copies migration metadata from the source document onto a list item. When the item is null
    /// it only logs and queues nothing; when the document is null the document fields are skipped,
    /// but the migrated-by and original user fields are still set.
    /// </summary>
    private void SetListItemFields(
        InternalDocument document,
        string createdByUser,
        string lastUpdatedUser,
        ListItem item)
    {
        if (item == null)
        {
            logger2.Trace("Item is null - unable to tag document {0} as it was not found", document?.Id);
        }
        else
        {
            if (document != null)
            {
                // Dates equal to EpochTime are treated as unset and are not written, so the item
                // keeps the dates SharePoint assigned.
                if (configurationResolver.Configuration.SharePointPreserveFileCreatedModifiedDates)
                {
                    if (document.Created != DateTimeUtility.EpochTime)
                    {
                        item[Constants.FIELD_CREATED] = document.Created;
                    }

                    if (document.LastModified != DateTimeUtility.EpochTime)
                    {
                        item[Constants.FIELD_MODIFIED] = document.LastModified;
                    }
                }

                if (document.IsOneNoteNotebook)
                {
                    item["MsDocumentObjectType"] = "OneNoteNotebook";
                }

                // Together the two branches write OriginalLocation for every document except
                // folders whose stream type is ShareFile or Sharepoint.
                if ((document.StreamType == DocumentLocationType.ShareFile ||
                     document.StreamType == DocumentLocationType.Sharepoint) && !document.IsFolder)
                {
                    item["MsDocumentOriginalLocationUrl"] = document.OriginalLocation;
                }
                else if (document.StreamType != DocumentLocationType.ShareFile &&
                         document.StreamType != DocumentLocationType.Sharepoint)
                {
                    item["MsDocumentOriginalLocationUrl"] = document.OriginalLocation;
                }

                item["MsDocumentOriginalHash"] = document.Hash;

                // Description and title are written only when non-empty, so existing values on the
                // item are not cleared.
                if (!string.IsNullOrEmpty(document.Description))
                {
                    item["MsDocumentDescription"] = document.Description;
                }

                if (!string.IsNullOrEmpty(document.Title))
                {
                    item["MsDocumentTitle"] = document.Title;
                }
            }

            item["MelveVia_MigratedBy"] = VersionHelper.GetAppVersionString();

            if (!string.IsNullOrEmpty(createdByUser))
            {
                item["MsDocumentOriginalCreatedBy"] = createdByUser;
            }

            if (!string.IsNullOrEmpty(lastUpdatedUser))
            {
                item["MsDocumentOriginalModifiedBy"] = lastUpdatedUser;
            }

            // Update only queues the change on the item's context; nothing here runs ExecuteQuery,
            // so the caller has to execute the context for the fields to be saved.
            item.Update();
        }
    }
}
