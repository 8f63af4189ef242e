using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Csom;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

/// <summary>
/// The site, list, item and permission reads of OneDriveCsomClient that the other parts of the
/// class leave out. Each call retries like the others: up to the configured retry count, then the
/// error is turned into a migration exception.
/// </summary>
internal sealed partial class OneDriveCsomClient
{
    /// <summary>The site collection and root web of a context, with their ids loaded.</summary>
    private (Site site, Web web) GetSiteWebs(ClientContext context)
    {
        var site = context.Site;
        var web = site.RootWeb;
        context.Load(site, s => s.Id);
        context.Load(web, w => w.Id);
        context.ExecuteQuery();
        return (site, web);
    }

    /// <summary>Retry limit of the OneDriveCsomClient.4 calls (its comment: "With RetryCount 3 a call is attempted at most four times").</summary>
    private static class RetryPolicy
    {
        public const int RetryCount = 3;
    }

    private T Retry<T>(string siteUrl, int retryCount, Exception exception, Func<int, T> again)
    {
        HandleServerException(exception);
        if (retryCount < configurationResolver.RetryCount)
        {
            retryCount++;
            if (exception is WebException webException)
                HandleWebException(siteUrl, retryCount, webException, null, null, null);
            return again(retryCount);
        }

        throw CreateMigrationException(exception);
    }

    public List<SitePropertiesCsom> GetSiteCollections(string siteUrl, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        try
        {
            using (var context = GetAuthenticatedContext(siteUrl))
            {
                var tenant = new Tenant(context);
                var sites = new List<SitePropertiesCsom>();
                string startIndex = null;
                do
                {
                    var page = tenant.GetSitePropertiesFromSharePoint(startIndex, false);
                    context.Load(page);
                    context.ExecuteQuery();
                    sites.AddRange(page.Select(s => new SitePropertiesCsom { Url = s.Url, Title = s.Title }));
                    startIndex = page.NextStartIndexFromSharePoint;
                }
                while (!string.IsNullOrEmpty(startIndex));

                return sites;
            }
        }
        catch (Exception e)
        {
            return Retry(siteUrl, retryCount, e, n => GetSiteCollections(siteUrl, n));
        }
    }

    /// <summary>
    /// Adds every web below the site (at any depth) to the map, keyed by its url (absolute when
    /// addBaseUrl, else server-relative).
    /// </summary>
    public void GetSubSiteCollections(string siteUrl, Dictionary<string, ISharePointTeamSiteExport> subSiteCollections, bool addBaseUrl = true, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsNull(subSiteCollections, nameof(subSiteCollections));
        try
        {
            var baseUri = new Uri(siteUrl);
            var baseUrl = baseUri.GetLeftPart(UriPartial.Authority);
            using (var context = GetAuthenticatedContext(siteUrl))
            {
                var pending = new Queue<Web>();
                pending.Enqueue(context.Web);
                while (pending.Count > 0)
                {
                    var webs = pending.Dequeue().Webs;
                    context.Load(webs);
                    context.ExecuteQuery();
                    foreach (var web in webs)
                    {
                        var key = addBaseUrl ? baseUrl + web.ServerRelativeUrl : web.ServerRelativeUrl;
                        if (!subSiteCollections.ContainsKey(key))
                            subSiteCollections.Add(key, new SharePointTeamSiteExport(web.ServerRelativeUrl, web.Title) { SiteUrl = baseUrl + web.ServerRelativeUrl });
                        pending.Enqueue(web);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Retry(siteUrl, retryCount, e, n => { GetSubSiteCollections(siteUrl, subSiteCollections, addBaseUrl, n); return true; });
        }
    }

    public bool CheckSubSiteExists(string siteParentUrl, string webUrl, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteParentUrl, nameof(siteParentUrl));
        try
        {
            using (var context = GetAuthenticatedContext(siteParentUrl))
            {
                var webs = context.Web.Webs;
                context.Load(webs);
                context.ExecuteQuery();
                var wanted = Uri.TryCreate(webUrl, UriKind.Absolute, out var absolute) ? absolute.AbsolutePath : webUrl;
                return webs.Any(w => string.Equals(w.ServerRelativeUrl.TrimEnd('/'), wanted?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(w.ServerRelativeUrl.TrimEnd('/').Split('/').Last(), wanted?.Trim('/'), StringComparison.OrdinalIgnoreCase));
            }
        }
        catch (Exception e)
        {
            return Retry(siteParentUrl, retryCount, e, n => CheckSubSiteExists(siteParentUrl, webUrl, n));
        }
    }

    public InternalSharePointList CreateDocumentLibrary(string siteUrl, string libraryTitle, bool getAllFields, bool getSchemaXml, int retryCount = 0)
    {
        return CreateSharePointList(siteUrl, libraryTitle, false, (int)ListTemplateType.DocumentLibrary, getAllFields, getSchemaXml, retryCount);
    }

    public List<InternalSharePointList> GetLists(string siteUrl, bool getAllFields, bool getSchemaXml, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        try
        {
            using (var context = GetAuthenticatedContext(siteUrl))
            {
                var (site, web) = GetSiteWebs(context);
                var lists = context.Web.Lists;
                context.Load(lists, CsomExpressionHelper.CreateListCollectionLoadExpressions());
                context.ExecuteQuery();
                return SharePointHelper.BuildInternalSharePointLists(lists.ToList(), getAllFields, getSchemaXml, site.Id, web.Id);
            }
        }
        catch (Exception e)
        {
            return Retry(siteUrl, retryCount, e, n => GetLists(siteUrl, getAllFields, getSchemaXml, n));
        }
    }

    public uint GetMaxItemsPerThrottledOperation(string siteUrl, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        try
        {
            using (var context = GetAuthenticatedContext(siteUrl))
            {
                var site = context.Site;
                context.Load(site, s => s.MaxItemsPerThrottledOperation);
                context.ExecuteQuery();
                return site.MaxItemsPerThrottledOperation;
            }
        }
        catch (Exception e)
        {
            return Retry(siteUrl, retryCount, e, n => GetMaxItemsPerThrottledOperation(siteUrl, n));
        }
    }

    /// <summary>
    /// The account name (claims login) of the profile of an e-mail, or null when there is no
    /// such profile.
    /// </summary>
    public string GetPersonPropertiesFromEmail(string siteUrl, string email, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        ThrowIf.Argument.IsEmpty(email, nameof(email));
        try
        {
            using (var context = GetAuthenticatedContext(siteUrl))
            {
                var properties = new PeopleManager(context).GetPropertiesFor("i:0#.f|membership|" + email);
                context.Load(properties, p => p.AccountName);
                context.ExecuteQuery();
                return properties.ServerObjectIsNull ? null : properties.AccountName;
            }
        }
        catch (Exception e)
        {
            return Retry(siteUrl, retryCount, e, n => GetPersonPropertiesFromEmail(siteUrl, email, n));
        }
    }

    /// <summary>
    /// The permissions an item has now: its own role assignments when it has unique ones, else
    /// none (it inherits).
    /// </summary>
    public SharedWithDetail GetCurrentAcls(string siteUrl, Guid listUniqueId, int itemId, bool isFolder, int retryCount = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
        try
        {
            using (var context = GetAuthenticatedContext(siteUrl))
            {
                var item = context.Web.Lists.GetById(listUniqueId).GetItemById(itemId);
                context.Load(item, i => i.HasUniqueRoleAssignments);
                context.ExecuteQuery();

                var detail = new SharedWithDetail
                {
                    IsInherited = !item.HasUniqueRoleAssignments,
                    DestinationHasUniquePermissions = item.HasUniqueRoleAssignments,
                };
                if (!item.HasUniqueRoleAssignments)
                    return detail;

                var assignments = item.RoleAssignments;
                context.Load(assignments);
                context.ExecuteQuery();
                foreach (var assignment in assignments)
                {
                    detail.AclItems.Add(new SharePointAclItem
                    {
                        PrincipalLogin = assignment.Member.LoginName,
                        RoleDef = assignment.RoleDefinitionBindings.Select(r => OneDriveAclHelper.GetRoleDef(r.Name)).ToList(),
                        UserGroupDetailed = new UserGroupDetailed
                        {
                            PrincipalId = assignment.PrincipalId.ToString(),
                            Login = assignment.Member.LoginName,
                            DisplayName = assignment.Member.Title,
                        },
                    });
                }

                return detail;
            }
        }
        catch (Exception e)
        {
            return Retry(siteUrl, retryCount, e, n => GetCurrentAcls(siteUrl, listUniqueId, itemId, isFolder, n));
        }
    }

    /// <summary>
    /// Reads a library page by page (BatchSizeExport items, from PagingInfo on), maps each item
    /// and hands the page to PreProcess, then each item to ProcessItem, or to ProcessReportItem
    /// in an environment scan. A report handler returning true, or an item handler returning
    /// false, stops the read.
    /// </summary>
    public void GetAllFilesFolders(GetAllLibraryItemsArgs args, bool includeDescriptionColumn = true)
    {
        ThrowIf.Argument.IsNull(args, nameof(args));
        try
        {
            using (var context = GetAuthenticatedContext(args.SiteUrl))
            {
                var list = context.Web.Lists.GetById(new Guid(args.ListUniqueId));
                var query = new CamlQuery
                {
                    ViewXml = "<View Scope=\"RecursiveAll\"><RowLimit>" + Math.Max(1, args.BatchSizeExport) + "</RowLimit></View>",
                    ListItemCollectionPosition = string.IsNullOrEmpty(args.PagingInfo) ? null : new ListItemCollectionPosition { PagingInfo = args.PagingInfo },
                };

                while (true)
                {
                    var items = list.GetItems(query);
                    context.Load(items);
                    context.ExecuteQuery();

                    var mapped = items.Select(item => ListItemCsomHelper.MapSharePointItem(
                        item,
                        item.HasUniqueRoleAssignments ? item.RoleAssignments.ToList() : new List<RoleAssignment>(),
                        null,
                        configurationResolver.Configuration,
                        args.UserId,
                        args.SharePointDocumentLibrary,
                        args.ListServerRelativeUrl,
                        args.GoogleFolder,
                        args.CustomFields)).ToList();

                    args.PreProcess?.Invoke(mapped);
                    foreach (var item in mapped)
                    {
                        var goOn = args.IsEnvironmentScan && args.ProcessReportItem != null
                            ? !args.ProcessReportItem(args.Library, item, args.UserContext)
                            : args.ProcessItem?.Invoke(item) ?? true;
                        if (!goOn)
                            return;
                    }

                    var position = items.ListItemCollectionPosition;
                    if (position == null || args.TestRead)
                        return;
                    args.PagingInfo = position.PagingInfo;
                    query.ListItemCollectionPosition = position;
                }
            }
        }
        catch (Exception e)
        {
            Retry(args.SiteUrl, args.RetryCount, e, n => { args.RetryCount = n; GetAllFilesFolders(args, includeDescriptionColumn); return true; });
        }
    }

    /// <summary>
    /// (Missing from the sources; written from the callers in OneDriveCsomClient.2.) The role
    /// assignments of one list item - by numeric id when given, otherwise by unique id - and whether
    /// the item exists. A missing item gives an empty list and false instead of an exception.
    /// </summary>
    private (List<RoleAssignment> roleAssignments, bool itemFound) GetRoleAssignmentsForItem(
        ClientContext ctx, List list, Guid uniqueItemId, int retry, int? listItemId)
    {
        try
        {
            return (GetRoleAssignmentsWithRetry(ctx, list, uniqueItemId, retry, listItemId), true);
        }
        catch (Exception ex) when (IsItemNotFound(ex))
        {
            return (new List<RoleAssignment>(), false);
        }
    }

    private static bool IsItemNotFound(Exception ex)
    {
        for (var e = ex; e != null; e = e.InnerException)
        {
            if (e is ServerException se &&
                (se.ServerErrorTypeName == "System.ArgumentException" ||
                 se.Message.IndexOf("does not exist", StringComparison.OrdinalIgnoreCase) >= 0))
                return true;
        }
        return false;
    }

    /// <summary>
    /// (Missing from the sources; written from the callers in OneDriveCsomClient.2.) The sharing
    /// information of a list item as the migration keeps it, or null when sharing is not migrated
    /// or the item has no role assignments. <paramref name="itemKey"/> is the item's unique id; when
    /// it is not a GUID (GetAllItemPermissions passes the user id) the unique id is read from the
    /// item <paramref name="listItemId"/> of list <paramref name="listId"/>.
    /// </summary>
    private mireza.Migration.Core.ObjectSharingSettings GetObjectSharingSettings(
        List<RoleAssignment> roleAssignments, ClientContext ctx, int listItemId, Guid listId, string itemKey)
    {
        if (!configurationResolver.Configuration.IsSharePointSharingEnabled())
            return null;
        if (roleAssignments == null || roleAssignments.Count == 0)
            return null;

        var uniqueId = itemKey;
        if (!Guid.TryParse(uniqueId, out _))
        {
            var item = ctx.Web.Lists.GetById(listId).GetItemById(listItemId);
            ctx.Load(item);
            ctx.ExecuteQuery();
            uniqueId = item["UniqueId"]?.ToString();
            if (string.IsNullOrEmpty(uniqueId))
                return null;
        }

        var settings = GetObjectSharingSettingsWithRetry(ctx, uniqueId, true, 0);
        if (settings == null)
            return null;

        return new mireza.Migration.Core.ObjectSharingSettings
        {
            ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(settings)
        };
    }
}
