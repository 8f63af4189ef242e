/*
 * Reads SharePoint sites and libraries for an environment scan, choosing a code path from the
 * configured migration platform. For SharePoint 2010 and 2013 it posts XML to the site's
 * client.svc ProcessQuery endpoint through a WebRequestHelper. Otherwise it defers to the base
 * class's GetSiteDetail and ScanLibrary. SetUp checks that the server's reported version matches
 * the configuration before running the base setup. The 2010 report pages through list items and
 * may fetch each item's role assignments as HTML, which HandleRoleAssignments parses. Each item is
 * then handed to a caller delegate that can end the scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using HtmlAgilityPack;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.ExchangeWS.EnvironmentScan;
using mireza.Migration.ExchangeWS;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;

internal sealed class SharePointReportServiceReader : SharePointOneDriveSource , mireza.Migration.ExchangeWS.EnvironmentScan.ISharePointReportServiceReader, IOneDriveServiceReader
{

    /// <summary>
    /// requestHelper is created only for 2010 and 2013, so every code path that uses it must stay
    /// behind the same platform checks.
    /// </summary>
    public SharePointReportServiceReader(mireza.Migration.Core.Configuration config, string siteUrl, string userName, string password,
        string domain,string clientId)
        : base(config, siteUrl, userName, password, domain, clientId)
    {
        if (MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SharePoint2010 || MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SharePoint2013)
            requestHelper = new WebRequestHelper(config);
    }
    
    public override void SetUp(bool skipClientSetup, IOneDriveConfig config, bool allowConfigOverride = false, bool getoAuthToken = false)
    {
        // Falls back to the MySharePoint host when no SharePoint host is configured, and the
        // header read below uses the same host.
        var helper  = new WebTransport(MigrationConfiguration, config.SharePointHost ?? config.MySharePointHost, AdminUser, AdminPassword, true, true, TenantName);
        // Reads the version header from the same host the transport was built for, falling back to
        // the MySharePoint host when no SharePoint host is set.
        var versionText = helper.GetHeaderValue(config.SharePointHost ?? config.MySharePointHost, 0);

        /* Determine what server version comes back from the service.
         */
        Nullable<MigrationPlatformExport> sPVersion = null;
        if (!string.IsNullOrWhiteSpace(versionText))
        {
            // The Version constructor throws on malformed text such as a single number, so a bad
            // header fails here instead of reaching the null check below.
            var serverVersion = new Version(versionText);
            sPVersion = OneDriveHelper.GetSharePointVersion(serverVersion);
        }

        /* If we don't get an answer, we can't tell what version the server actually is,
         * so bail out with an error.
         */
        if (sPVersion == null)
            throw new Exception("Could not connect to SharePoint Server Web Services provider endpoint");


        /* Verify that the configured version matches the version the server reports.
         */
        if (!sPVersion.Equals(MigrationConfiguration.MigrationPlatform))
            throw new Exception(
                $"SharePoint Service Version registry setting {sPVersion} does not correspond to the configuration setting {MigrationConfiguration.MigrationPlatform}.");

        // Base setup runs only once both the connection check and the version match have passed.
        base.SetUp(skipClientSetup, config, allowConfigOverride, getoAuthToken);
    }

    /// <summary>
    /// On 2010 the method uses its own XML paging and ignores position and maxResultRows; every
    /// other platform forwards them to ScanLibrary.
    /// </summary>
    public void ProcessFilesFoldersReport(
        int timeout,
        InternalSharePointList list, 
        ProcessReportItemDelegate processItemDelegate,
        SharePointScanProcessUserContext siteContext,
        ListItemCollectionPosition position = null, 
        int maxResultRows = 0)
    {
        if (MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SharePoint2010)
        {
            ProcessSharePoint2010Report(timeout, list, processItemDelegate, siteContext);
            return;
        }

        ScanLibrary(timeout, list, processItemDelegate, siteContext, position, maxResultRows);
    }

    /// <summary>
    /// On 2010 and 2013 the administrators are the site users with IsSiteAdmin set, and the title
    /// comes from the parsed ProcessQuery response. Both branches query
    /// OneDriveConfig.AuthenticateUrl.
    /// </summary>
    public SharePointSiteDetail GetSiteDetails(string siteUrl = null, int timeout = 0)
    {
        if (MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SharePoint2010 || MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SharePoint2013)
        {
            var coll = GetSharePointUsers();
            var apiUrl = OneDriveConfig.AuthenticateUrl + "/_vti_bin/client.svc/ProcessQuery";
            var payloadXml = string.Format("SITE_DETAIL_QUERY_XML:{0}", OneDriveConfig.AuthenticateUrl);
            var responseXml = requestHelper.MakePostRequestXmlUTF8(apiUrl, payloadXml, AdminUser, AdminPassword, TenantName, 0);

            var siteData = SharePointXmlParser.ParseSiteData(responseXml);
            return new SharePointSiteDetail
            {
                CollectionAdministrators = new List<SharePointUser>( coll.Where((p)=>p.IsSiteAdmin)),
                Title = siteData.Title
            };
        }
        return GetSiteDetail(OneDriveConfig.AuthenticateUrl, 0);
    }

    /// <summary>
    /// Posts the list query, hands each parsed item to the delegate, then re-posts the same
    /// document with an updated continuation Id until a response has no node carrying an Id
    /// attribute.
    /// </summary>
    private void ProcessSharePoint2010Report(
        int timeout,
        InternalSharePointList list,
        ProcessReportItemDelegate processItemDelegate,
        SharePointScanProcessUserContext siteContext)
    {
        Log.Debug("Processing SharePoint 2010 Report. " + OneDriveConfig.AuthenticateUrl);
        /* The process is:
         * Create the service query
         * For each record in the result
         *     handle it
         * continuation until we're done.
         */
        var apiUrl = OneDriveConfig.AuthenticateUrl + "/_vti_bin/client.svc/ProcessQuery";

        int i;
        string nextPageQuery;

        XmlNamespaceManager nameSpaceManager;
        XmlNodeList metaNodes;

        #region Setup Queries and namespaces
        var xmlPayLoadBody = string.Format(
            "LIST_ITEMS_QUERY_XML:{0}:{1}:{2}",
            list.Id,
            @"aggregation1",
            timeout
              );

        var xmlDoc = new XmlDocument();
        // The payload is kept as an XmlDocument so that its continuation parameter can be edited
        // in place between pages.
        xmlDoc.LoadXml(xmlPayLoadBody);

        // Setup our Namespaces
        nameSpaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
        nameSpaceManager.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");

        // Selects the String parameter under the second ObjectPath; the Id attribute of its first
        // child is overwritten for each new page.
        var xnLastRow =  xmlDoc.SelectSingleNode("/Request/Actions/ObjectPath[2]/Parameters/Parameter[@Type='String']", nameSpaceManager);
        #endregion

        // the payload that allows us to get additional items if the the result set is larger than the MaxRowItems
        do
        {
            // Each pass posts the current OuterXml, which includes any continuation Id written on
            // the previous pass.
            var result = requestHelper.MakePostRequestXmlUTF8(apiUrl, xmlDoc.OuterXml, AdminUser, AdminPassword, TenantName, 0);

            var contentXmlDoc = new XmlDocument();
            contentXmlDoc.LoadXml(result);

            metaNodes = contentXmlDoc.GetElementsByTagName ("m:properties");

            SharePointXmlParser.ValidateResponse(result);

            #region Process Files and Folder XML Results
            foreach (XmlNode item in metaNodes)
            {
                Log.Debug($"Processing {item.ChildNodes.Count} child nodes ...");

                if (item.Name == "m:properties")
                {
                    for (i = 0; i < item.ChildNodes.Count; i++)
                    {
                        // Only the d:FSObjType child triggers parsing; the properties node and
                        // that child's index are passed to ParseItem.
                        if (item.ChildNodes[i].Name != "d:FSObjType") continue;

                        // Get the SPO Item API info to the InternalSPOItem format
                        var spoItemInternal = SharePointXmlParser.ParseItem(MigrationConfiguration, null, item, i);

                        // Permissions are fetched per item, costing one extra GET per item, and
                        // only when the scan reports file permissions and document sharing is not
                        // set to None.
                        if (siteContext.ReportOnFilePermissions
                            && MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SharePoint2010
                            && MigrationConfiguration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.None)
                        {
                            // The detail URL for this document
                            var apiUrlItem = $"{OneDriveConfig.AuthenticateUrl}/_api/Web/Lists('{list.Id}')/GetItemById({spoItemInternal.ItemId})/RoleAssignments";
                            // The response is passed on as raw text; HandleRoleAssignments parses
                            // it as HTML.
                            var result2 = requestHelper.MakeGetRequest(apiUrlItem, OneDriveConfig.AuthenticateUrl, AdminUser, AdminPassword, false, 0, TenantName);
                            HandleRoleAssignments(result2, spoItemInternal);
                        }

                        // Invoke the caller's callback method
                        if (processItemDelegate(list, spoItemInternal, siteContext))
                            return;
                    }
                }
            }
            #endregion

            /* We're at the end of the file matching our query. Set our marker to clear out the loop
             * if we wind up getting the addition results NextPage payload that we need, or, leave things as they are.
             */
            nextPageQuery = string.Empty;

            #region Setup SPO REST API for a new align XML Results
            // Every node that has an Id overwrites the marker, so the last one wins: for nodes
            // with Ids "a" and "b", the next page uses "b".
            for (i = 0; i < metaNodes.Count; i++)
            {
                if (metaNodes[i].Attributes["Id"] == null) continue;

                Log.Debug("Getting and adding continuation element for next batch ...");

                nextPageQuery = metaNodes[i].Attributes["Id"].Value;
                xnLastRow.ChildNodes[0].Attributes["Id"].InnerText = nextPageQuery;

                Log.Debug("Batch continuation element added. Will redo Web request with new data for next page. " + nextPageQuery);
            }
            #endregion

        } while ((!string.IsNullOrEmpty(nextPageQuery)));
    }

    /// <summary>
    /// Handles Role Assignment that are unique to the server
    /// </summary>
    /// <param name="result"></param>
    /// <param name="spoItemInternal"></param>
    private void HandleRoleAssignments(string result, InternalSharePointItem spoItemInternal)
    {
        var details = new List< SharePointRoleAssignment > ();
        var hasUniqueRoleAssignments = false;

        // Only responses that contain "ms-vb-user" are parsed. For anything else the item still
        // has its flag set to false and gets an empty list at the end.
        if (!string.IsNullOrEmpty(result) && result.Contains("ms-vb-user"))
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(result);

            var table = htmlDoc?.DocumentNode?.SelectSingleNode("//table[@class='ms-rteTable-GridLinesLight']");
            // If the grid table is missing, there are no rows and the item has no permissions.
            var rows = table?.Descendants("tr") ?? Enumerable.Empty<HtmlNode>();
            var permRows = rows.Skip(1);  // skip the header row

            // Turns each data row into the trimmed inner text of its td cells.
            var matrix = (from row in permRows select row.Elements("td").Select(p=>p.InnerText.Trim()).ToList()).ToList();

            foreach (var item in matrix)
            {
                item.ToArray();
                string principalType = string.Empty, username = string.Empty, roleDefinition=string.Empty;

                if(item.Count() == 4)
                {
                    var row = item.Skip(1).ToArray();
                    principalType = !string.IsNullOrEmpty(row[0]) ? row[0].ToLower() : string.Empty;
                    username = row[1];
                    roleDefinition = row[2];
                }
                else if (item.Count() == 5)
                {
                    var row = item.Skip(2).ToArray();
                    principalType = !string.IsNullOrEmpty(row[0]) ? row[0].ToLower() : string.Empty;
                    username = row[1];
                    roleDefinition = row[2];
                    // One 5-cell row is enough to mark the item as having unique role assignments;
                    // nothing sets the flag back to false.
                    hasUniqueRoleAssignments = true;
                }
                else
                {
                    continue;
                }

                // make sure we have a role and a user defined, in additional to not trying to capture Limited Access which is 
                // and thats restricted to the server, in click and point
                if (item.Count() > 3 
                    && !string.IsNullOrEmpty(roleDefinition) 
                    && !string.IsNullOrEmpty(username) 
                    && !string.IsNullOrEmpty(principalType)
                    && !ENVIRONMENT_SCAN_LIMITED_ACCESS_PERM.Equals(roleDefinition)
                    && !ENVIRONMENT_SCAN_LIMITED_ACCESS_PERM_DETAIL.Equals(roleDefinition))
                {
                    if (!string.IsNullOrEmpty(username))
                    {
                        // Replaces the login with its mapped email when the map has one; otherwise
                        // the login is kept.
                        if (UserEmailsByLogin.ContainsKey(username))
                            username = UserEmailsByLogin[username];
                    }
                    // Create the user ...
                    var sup = new List<SharePointRoleAssignment.RoleDefinition>();

                    // Comma-separated roles each become one definition. For example, "Read,
                    // Contribute" yields two definitions, with Ids from ToPermissionMask("Read")
                    // and ToPermissionMask("Contribute") after trimming.
                    foreach (var role in roleDefinition.Split(new char[] { ',' }))
                    {
                        var rd = new SharePointRoleAssignment.RoleDefinition()
                        {
                            Member = new SharePointUser {
                                LoginName = username,
                                PrincipalType = CSOMEnumMapper.Map(RoleHelper.ToPrincipalType(principalType))
                            },
                            RoleTypeKind = CSOMEnumMapper.Map(RoleType.None),
                            Id = RoleHelper.ToPermissionMask(role.Trim())
                        };
                        sup.Add(rd);
                    }

                    // Each accepted row produces one assignment, whose member is the same user as
                    // in its definitions.
                    var per = new SharePointRoleAssignment
                    {
                        Member = new SharePointUser
                        {
                            LoginName = username,
                            PrincipalType = CSOMEnumMapper.Map(RoleHelper.ToPrincipalType(principalType))
                        },

                        RoleDefinitionBindings = sup
                    };

                    details.Add(per);
                }
            }
        }
        else
        {
            Log.Debug("Null result found to HandleRoleAssignments");
        }
        // Both values are always assigned, replacing whatever the item held before, even when
        // nothing was parsed.
        spoItemInternal.HasUniqueRoleAssignments = hasUniqueRoleAssignments;
        spoItemInternal.SharePointRoleAssignment = new List<SharePointRoleAssignment>(details);
    }
}
