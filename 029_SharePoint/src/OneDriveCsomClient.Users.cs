/*
 * Reads user profiles, lists, files, site users and groups from SharePoint through CSOM and
 * converts them into the migration core's types. Each public method opens its own authenticated
 * ClientContext for the given site URL, queues loads and runs ExecuteQuery, so no context or
 * loaded object is shared between calls. All methods share one failure path: HandleServerException
 * runs first, then, while iteration is below RetryPolicy.RetryCount, a WebException is passed to
 * HandleWebException and the method calls itself with iteration raised by one. Once retries are
 * used up, the exception is wrapped by CreateMigrationException and thrown, and a caller passing a
 * nonzero iteration gets fewer retries.
 */
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.Common;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using File = Microsoft.SharePoint.Client.File;

internal sealed partial class OneDriveCsomClient : SharePointRequestBase, mireza.Migration.Core.OneDriveSharePoint.Interfaces.IOneDriveCsom
{
    /// <summary>
    /// Looks up one user's profile through PeopleManager and returns it as PersonPropertiesCsom, or
    /// null when the server reports no such profile.
    /// </summary>
    public PersonPropertiesCsom GetOneDrive(string siteUrl, string userIdentifier, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        ThrowIf.Argument.IsEmpty(userIdentifier, "userIdentifier");

        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                var peopleManager = new PeopleManager(clientContext);
                var personProperties = peopleManager.GetPropertiesFor(userIdentifier);
                // Only these four properties are requested, so BuildPersonProperties sees Email
                // and other unlisted members as not loaded.
                clientContext.Load(personProperties,
                    p => p.AccountName,
                    p => p.DisplayName,
                    p => p.UserProfileProperties,
                    p => p.PersonalUrl);
                clientContext.ExecuteQuery();

                // ServerObjectIsNull is only known after ExecuteQuery, so this check has to come
                // after the round trip.
                return personProperties?.ServerObjectIsNull == true ? null : SharePointHelper.BuildPersonProperties(personProperties);
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            // Counting attempts with RetryCount 3: calls run with iteration 0, 1, 2 and 3, and the
            // fourth failure sees 3 < 3 as false and throws, giving at most RetryCount + 1
            // attempts.
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                // The recursive call builds a fresh context, because the using block has already
                // disposed the one that failed.
                return GetOneDrive(siteUrl, userIdentifier, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Returns the first list whose Title equals listName exactly, with case counted, or null when
    /// none matches.
    /// </summary>
    public mireza.Migration.Core.InternalSharePointList GetListByTitle(string siteUrl, string listName, bool loadAllRoleAssignments, bool includeDeepProperties, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        ThrowIf.Argument.IsEmpty(listName, "listName");
        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                (var site, var web) = GetSiteAndWeb(clientContext);
                var lists = web.Lists;
                // One query loads the whole list collection with the shared load expressions, and
                // every list is converted before the title filter runs.
                clientContext.Load(lists, CsomExpressionHelper.CreateListCollectionLoadExpressions());
                clientContext.ExecuteQuery();

                // The site and web Ids come from the same context, so the built lists carry the
                // ids of the web they were read from.
                return SharePointHelper.BuildInternalSharePointLists(lists.ToList(), loadAllRoleAssignments, includeDeepProperties, site.Id, web.Id).FirstOrDefault(l => l.Title == listName);
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                return GetListByTitle(siteUrl, listName, loadAllRoleAssignments, includeDeepProperties, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Opens an on-premises file by its server-relative path and returns it wrapped by
    /// webRequestHelper as an encrypted hash stream.
    /// </summary>
    public System.IO.Stream GetSharePointOnPremiseFileStream(mireza.Migration.Core.InternalDocument item, string siteUrl, string encryptionKey, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        ThrowIf.Argument.IsNull(item, nameof(item));

        System.IO.Stream hashedStream = null;
        // The Uri is built outside the try, so a malformed StreamLocation throws at once and never
        // reaches the retry path.
        System.Uri uri = new System.Uri(item.StreamLocation);
        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                var file = File.OpenBinaryDirect(clientContext, uri.LocalPath);
                // fileStream is disposed when this block ends, before hashedStream is returned to
                // the caller.
                using (var fileStream = file.Stream)
                {
                    hashedStream = webRequestHelper.GetEncryptedHashStream(item, fileStream, encryptionKey, false);
                }
                return hashedStream;
            }
        }
        catch (System.Exception exc)
        {
            // A wrapper made before the failure is disposed here so each retry starts without one
            // left open.
            hashedStream?.Dispose();
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    // Unlike the other methods, the file path rather than siteUrl is reported to
                    // HandleWebException.
                    HandleWebException(uri.LocalPath, iteration, webException, null, null, null);
                }
                return GetSharePointOnPremiseFileStream(item, siteUrl, encryptionKey, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Starts a SharePoint async read job over several URLs and returns its job id; urls is passed
    /// through without checks.
    /// </summary>
    public System.Guid CreateSpAsyncReadJobWithMultiUrl(string siteUrl, string[] urls, AsyncReadOptionsCsom asyncReadOptions, string taskListId, string completedTasksListId, string encryptionKey, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        ThrowIf.Argument.IsNull(asyncReadOptions, nameof(asyncReadOptions));

        try
        {
            // An empty or null key leaves encryption null, so the job is created without an
            // EncryptionOption.
            EncryptionOption encryption = null;
            if (!string.IsNullOrEmpty(encryptionKey))
            {
                // The key must be Base64; a malformed key raises FormatException inside the try,
                // so it goes through the same retry path as server errors.
                encryption = new EncryptionOption
                {
                    AES256CBCKey = System.Convert.FromBase64String(encryptionKey)
                };
            }
            // The core options are copied field by field into the CSOM type that
            // CreateSPAsyncReadJobWithMultiUrl takes.
            AsyncReadOptions sharePointOptions = new AsyncReadOptions()
            {
                IncludeDirectDescendantsOnly = asyncReadOptions.IncludeDirectDescendantsOnly,
                IncludeExtendedMetadata = asyncReadOptions.IncludeExtendedMetadata,
                IncludeSecurity = asyncReadOptions.IncludeSecurity,
                IncludeVersions = asyncReadOptions.IncludeVersions
            };
            // StartChangeToken is set only when it has text, so an empty token leaves the
            // SharePoint default in place.
            if (!string.IsNullOrEmpty(asyncReadOptions.StartChangeToken))
            {
                sharePointOptions.StartChangeToken = asyncReadOptions.StartChangeToken;
            }

            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                var jobResult = clientContext.Site.CreateSPAsyncReadJobWithMultiUrl(urls, sharePointOptions, encryption, taskListId, completedTasksListId);
                clientContext.ExecuteQuery();
                // jobResult.Value is filled only by ExecuteQuery, so JobId can be read only after
                // it.
                return jobResult.Value.JobId;
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                return CreateSpAsyncReadJobWithMultiUrl(siteUrl, urls, asyncReadOptions, taskListId, completedTasksListId, encryptionKey, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Builds a map from server-relative folder URL to a number: the root folder's file count for
    /// the given list, and the lookup id from each subfolder's "Id" field.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, int> GetSmTotalFileCounts(string siteUrl, string sitePath, System.Guid? listId, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        ThrowIf.Argument.IsEmpty(sitePath, "sitePath");

        // The dictionary is made outside the try; a retry returns the map built by its own call
        // and leaves this one behind.
        System.Collections.Generic.Dictionary<string, int> result = new System.Collections.Generic.Dictionary<string, int>();
        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                clientContext.Load(clientContext.Web);

                var siteFolder = clientContext.Web.GetFolderByServerRelativeUrl(sitePath);

                List list = null;
                // A null or empty Guid skips the list lookup, so only the subfolder entries are
                // returned.
                if (listId.HasValue && listId.Value != System.Guid.Empty)
                {
                    list = clientContext.Web.Lists.GetById(listId.Value);
                    // Both the list and the folder loads are batched into the single ExecuteQuery
                    // below.
                    clientContext.Load(list,
                        s => s.RootFolder.ServerRelativeUrl,
                        s => s.RootFolder.Files);
                }

                clientContext.Load(siteFolder, CsomExpressionHelper.GetSmTotalFileCounts());
                clientContext.ExecuteQuery();

                if (list != null)
                {
                    // Files counts only the files placed directly in the list's root folder, for
                    // example 5 files under "/sites/a/Docs" gives the entry "/sites/a/Docs" → 5.
                    result.Add(list.RootFolder.ServerRelativeUrl, list.RootFolder.Files.Count);
                }

                // Subfolders whose list item lacks an "Id" field are skipped and get no entry.
                foreach (var folder in siteFolder.Folders)
                {
                    if (folder.ListItemAllFields.FieldValues.ContainsKey("Id"))
                    {
                        var lookupValue = folder.ListItemAllFields["Id"] as FieldLookupValue;
                        // This exception is thrown inside the try, so it goes through the same
                        // retry path before being wrapped.
                        if (lookupValue == null)
                            throw new System.Exception("Migration Folder ID is not of required type FieldLookupValue. This means SM is not setup correctly in the targeted SharePoint List.");

                        // Add throws on a repeated key, for example when a subfolder URL equals
                        // the list root URL added above.
                        result.Add(folder.ServerRelativeUrl, lookupValue.LookupId);
                    }
                }
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                return GetSmTotalFileCounts(siteUrl, sitePath, listId, iteration);
            }
            throw CreateMigrationException(exc);
        }

        return result;
    }

    /// <summary>
    /// Returns profile properties for each site user whose login name carries the
    /// "i:0#.f|membership|" claims prefix; other site users are skipped.
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.OneDriveSharePoint.PersonPropertiesCsom> GetUsers(string siteUrl, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                var web = clientContext.Web;
                clientContext.Load(web);
                // Loading SiteUsers with the web lets the loop below enumerate them without
                // another round trip.
                clientContext.Load(web.SiteUsers);
                clientContext.ExecuteQuery();
                var siteUsers = web.SiteUsers;

                var peopleManager = new PeopleManager(clientContext);

                var users = new System.Collections.Generic.List<mireza.Migration.Core.OneDriveSharePoint.PersonPropertiesCsom>();

                foreach (var user in siteUsers)
                {
                    try
                    {
                        // The null check keeps StartsWith from running on a user with no login
                        // name.
                        if (user.LoginName != null && user.LoginName.StartsWith("i:0#.f|membership|"))
                        {
                            // Each matching user costs one ExecuteQuery, so the number of server
                            // calls grows with the user count.
                            var personProperties = peopleManager.GetPropertiesFor(user.LoginName);
                            clientContext.Load(personProperties,
                                p => p.AccountName,
                                p => p.DisplayName,
                                p => p.UserProfileProperties,
                                p => p.Email,
                                p => p.AccountName
                                );
                            // Here Email is loaded, unlike in GetOneDrive, while PersonalUrl is
                            // not.
                            clientContext.ExecuteQuery();

                            users.Add(SharePointHelper.BuildPersonProperties(personProperties));
                        }
                    }
                    catch (System.Exception generalException)
                    {
                        // A failure for one user is logged and skipped, so it neither stops the
                        // loop nor starts the outer retry.
                        logger2.Warn(generalException, "Error reading user information for {personAccount} from source SiteUserInformation. Exception Text: {exceptionText}", user.LoginName, generalException.Message);
                    }
                }
                return users;
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                return GetUsers(siteUrl, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Reads the site's user information list and returns one UserCsom per item that is a "Site
    /// User" with a non-empty Roles value.
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.OneDriveSharePoint.UserCsom> GetSiteUsers(string siteUrl, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                // An empty CamlQuery uses the default query, so items are read without a filter
                // and are filtered in code below.
                var caml = new CamlQuery();
                var items = clientContext.Web.SiteUserInfoList.GetItems(caml);
                clientContext.Load(items);
                clientContext.ExecuteQuery();
                var resultList = new System.Collections.Generic.List<mireza.Migration.Core.OneDriveSharePoint.UserCsom>();
                items.ToList().ForEach(i =>
                {
                    // The content type is compared ignoring case, so "site user" also matches.
                    if (string.Compare(i["ContentType"].ToString(), "Site User", true) == 0 && i["Roles"].ToString() != "")
                    {
                        // EnsureUser resolves the item's Name to a User, giving the login name and
                        // id stored below, with one ExecuteQuery per kept item.
                        User user = clientContext.Web.EnsureUser(i["Name"].ToString());
                        clientContext.Load(user);
                        clientContext.ExecuteQuery();
                        // Groups splits Roles on commas and semicolons and drops empty parts, so
                        // "Members;Owners," becomes ["Members", "Owners"]; Alias, Email, JobTitle
                        // and Title become "" when the field is null.
                        resultList.Add(new mireza.Migration.Core.OneDriveSharePoint.UserCsom
                        {
                            Groups = i["Roles"].ToString().Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries),
                            LoginName = user.LoginName,
                            UserId = user.Id,
                            FieldValues = i.FieldValues,
                            Alias = (i["Account"] ?? "").ToString(),
                            Email = (i["EMail"] ?? "").ToString(),
                            JobTitle = (i["JobTitle"] ?? "").ToString(),
                            Title = (i["Title"] ?? "").ToString(),
                            SiteAccess = i["SiteAccess"].ToString(),
                            PrincipalType = i["PrincipalType"].ToString(),
                        });
                    }
                });
                return resultList;
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                return GetSiteUsers(siteUrl, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }

    /// <summary>
    /// Returns every site group with its settings and the owner's login name as GroupCsom objects.
    /// </summary>
    public System.Collections.Generic.List<mireza.Migration.Core.OneDriveSharePoint.GroupCsom> GetSiteSharePointGroups(string siteUrl, int iteration = 0)
    {
        ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
        try
        {
            using (var clientContext = GetAuthenticatedContext(siteUrl))
            {
                var groups = clientContext.Web.SiteGroups;
                // The first Load brings the default group properties and the second adds
                // Owner.LoginName; both are served by the one ExecuteQuery below.
                clientContext.Load(groups);
                clientContext.Load(groups, gs => gs.Include(g => g.Owner.LoginName));

                clientContext.ExecuteQuery();
                var resultList = new System.Collections.Generic.List<mireza.Migration.Core.OneDriveSharePoint.GroupCsom>();
                groups.ToList().ForEach(g =>
                {
                    // OnwerTitle is filled from the owner's login name, not from the owner's
                    // title.
                    resultList.Add(new mireza.Migration.Core.OneDriveSharePoint.GroupCsom
                    {
                        Id = g.Id,
                        OnwerTitle = g.Owner.LoginName,
                        LoginName = g.LoginName,
                        IsHiddenInUI = g.IsHiddenInUI,
                        AllowMembersEditMembership = g.AllowMembersEditMembership,
                        AllowRequestToJoinLeave = g.AllowRequestToJoinLeave,
                        AutoAcceptRequestToJoinLeave = g.AutoAcceptRequestToJoinLeave,
                        CanCurrentUserEditMembership = g.CanCurrentUserEditMembership,
                        CanCurrentUserManageGroup = g.CanCurrentUserManageGroup,
                        CanCurrentUserViewMembership = g.CanCurrentUserViewMembership,
                        Description = g.Description,
                        OnlyAllowMembersViewMembership = g.OnlyAllowMembersViewMembership,
                        OwnerIsUser = g.OwnerIsUser,
                        RequestToJoinLeaveEmailSetting = g.RequestToJoinLeaveEmailSetting,
                        Title = g.Title,
                        PrincipalType = (mireza.Migration.Core.SharePointPrincipalType)(int)g.PrincipalType,
                    });
                });
                return resultList;
            }
        }
        catch (System.Exception exc)
        {
            HandleServerException(exc);
            if (iteration < RetryPolicy.RetryCount)
            {
                iteration += 1;
                if (exc is WebException webException)
                {
                    HandleWebException(siteUrl, iteration, webException, null, null, null);
                }
                return GetSiteSharePointGroups(siteUrl, iteration);
            }
            throw CreateMigrationException(exc);
        }
    }
}
