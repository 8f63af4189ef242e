/*
 * Reads document libraries, files, users, groups and permissions from a SharePoint site for a
 * migration. Most calls go to the base reader unless the platform is SPOnPremise; for users,
 * groups and the personal URL, ADFS is handled locally as well, using raw SOAP posts and HTML
 * parsing. SetUp must run first: it fixes OneDriveConfig.AuthenticateUrl, builds the clients,
 * loads users and groups, and then calls GetSiteLists, which on-premises attaches role assignments
 * to each library. On-premises file listing pages through Lists.asmx by copying each page's
 * ows_MetaInfo value back into the query, and can fetch each item's sharing page to build its
 * AclItems.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using HtmlAgilityPack;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

#pragma warning disable CS0612 // Type or member is obsolete
#pragma warning disable CS0618 // Type or member is obsolete
internal class SharePointOneDriveSource : OneDriveServiceReader
{
    /// <summary>
    /// Created only in the constructor and only for SPOnPremise; every on-premises path below that
    /// posts through it relies on that.
    /// </summary>
    protected WebRequestHelper requestHelper;

    /// <summary>
    /// Caches, per login or title, whether GetUserInfo reported a domain group, so each name is
    /// queried at most once per instance. Keys use the default case-sensitive comparison.
    /// </summary>
    private readonly Dictionary<string, bool> mapToGoogle = new Dictionary<string, bool>();

    public SharePointOneDriveSource(mireza.Migration.Core.Configuration configuration, string tenantString, string clientId, string privateKey, string userAgent, string sharingToken) : base(configuration, tenantString, clientId, privateKey, null, true, userAgent, sharingToken)
    {
        // The shared helper is built only for on-premises; the ADFS branches of GetSiteGroups,
        // GetSiteUsers and LoadPersonalSiteUrl create their own WebRequestHelper per call instead.
        if (MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SPOnPremise)
        {
            requestHelper = new WebRequestHelper(configuration);
        }
    }

    /// <summary>
    /// Checks the admin credentials against the resolved AuthenticateUrl; urlSuffix only appears in
    /// the error message.
    /// </summary>
    public override void Authenticate(string urlSuffix)
    {
        Log.Debug("Begin onPremise Authenticate: " + OneDriveConfig.AuthenticateUrl);

        try
        {
            // A false result becomes an UnauthorizedAccessException. That exception is rethrown
            // unlogged by the first catch, while any other failure is logged as a warning and then
            // rethrown.
            bool valid = SharePointClient.ValidateCredentials(OneDriveConfig.AuthenticateUrl, 0);
            Log.Debug("Authenticated successfully");
            if (!valid)
            {
                throw new UnauthorizedAccessException(string.Format("credentials for: {0} are not valid for url: {1}", urlSuffix, OneDriveConfig.AuthenticateUrl));
            }
        }
        catch (UnauthorizedAccessException)
        {
            throw;
        }
        catch (Exception exc)
        {
            Log.Warn(exc, "Unable authenticate, exception is: " + exc.Message);
            throw;
        }
    }

    /// <summary>
    /// Fills in OneDriveConfig.AuthenticateUrl for a personal site. On-premises and ADFS discover
    /// it with a GetWebs call; the two online platforms defer to the base reader. Any other
    /// platform value throws.
    /// </summary>
    public override void ResolvePersonalUrl(string filename)
    {
        Log.Debug(string.Format("Begin ConfigureWebRequest: {0}", MigrationConfiguration.MigrationPlatform));

        switch (MigrationConfiguration.MigrationPlatform)
        {
            case MigrationPlatformExport.SPOnPremise:
            case MigrationPlatformExport.ADFS:
                {
                    LoadPersonalSiteUrl(filename);
                    break;
                }
            case MigrationPlatformExport.SPOnline:
            case MigrationPlatformExport.OneDriveBusiness:
                {
                    base.ResolvePersonalUrl(filename);
                    break;
                }
            default:
                {
                    throw new ArgumentNullException("must use either ADFS or Oracle Database server");
                }
        }
    }

    /// <summary>
    /// For example, a 5,000,000-byte file falls in the 1 to 10,485,759 byte range and loses its
    /// SharePoint URL. A file reporting FileSize 0 keeps it.
    /// </summary>
    public override Stream GetOneDriveStream(InternalDocument doc, long offset, long chunkSize, string sharepointUrl, int retryAttempt = 0)
    {
        if (doc.FileSize > 0 && doc.FileSize < 10485760) //less than 10 MB no need for offset
        {
            sharepointUrl = null;
        }

        // Off-premises the whole stream comes from SharePointClient.GetStream, and offset and
        // chunkSize are not passed on. On-premises the base reader gets all arguments.
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            return SharePointClient.GetStream(doc, OneDriveConfig.AuthenticateUrl, sharepointUrl, retryAttempt);
        }

        return base.GetOneDriveStream(doc, offset, chunkSize, sharepointUrl, retryAttempt);
    }

    /// <summary>
    /// Only ADFS and on-premises use the ListGroups SOAP call; other platforms use the base
    /// implementation.
    /// </summary>
    public override List<OneDriveGroupCollection.Result> GetSiteGroups(string strURL = null)
    {
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.ADFS
            && MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            return base.GetSiteGroups(strURL);
        }
        // A null URL falls back to the service endpoint under the current AuthenticateUrl, so
        // SetUp must have set it.
        if (strURL == null)
        {
            strURL = OneDriveConfig.AuthenticateUrl + "/_vti_bin/SWhiteboardDocumentServer.asmx";
        }
        Log.Debug(string.Format("Begin GetSiteGroups"));

        OneDriveGroupCollection.Result col = null;

        List<OneDriveGroupCollection.Result> groupResults = new List<OneDriveGroupCollection.Result>();

        try
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper(MigrationConfiguration);

            XmlDocument xmlDoc = new XmlDocument();

            var responseXmlString = webRequestHelper.MakePostRequestXmlUTF8(
                strURL,
                "http://tempuri.org/ListGroups",
                AdminUser,
                AdminPassword,
                TenantName,
                0);

            Log.Debug("Got response from ListGroups");

            string errorCode = string.Empty;

            // The extractor reports a service error through errorCode; a non-empty value aborts
            // before any XML parsing, and the outer catch then returns an empty list.
            XmlTextExtractor.ExtractText(responseXmlString, ref errorCode);

            if (!string.IsNullOrEmpty(errorCode))
            {
                throw new Exception(errorCode);
            }

            xmlDoc.LoadXml(responseXmlString);

            XmlNodeList groupNodeList = xmlDoc.GetElementsByTagName("Group");

            // Each Group element becomes one result. ID is parsed with TryParse, so a non-numeric
            // ID leaves Id at its default. Missing Name or LoginName attributes leave those fields
            // unset rather than skipping the group.
            foreach (XmlNode x in groupNodeList)
            {
                try
                {
                    col = new OneDriveGroupCollection.Result();

                    if (x.Attributes != null)
                    {
                        if (x.Attributes["ID"] != null)
                        {
                            int id;
                            if (int.TryParse(x.Attributes["ID"].Value, out id))
                            {
                                col.Id = id;
                            }
                        }
                    }

                    if (x.Attributes != null)
                    {
                        if (x.Attributes["Name"] != null)
                        {
                            col.Title = x.Attributes["Name"].Value;
                        }
                    }

                    if (x.Attributes != null)
                    {
                        if (x.Attributes["LoginName"] != null)
                        {
                            col.LoginName = x.Attributes["LoginName"].Value;
                        }
                    }
                    groupResults.Add(col);
                }
                catch (Exception exc)
                {
                    // A failure on one group is logged and that group is dropped; the loop carries
                    // on with the rest.
                    Log.Warn(exc, "Inner exception: " + exc.Message);
                }
            }
        }
        catch (Exception exc)
        {
            // Request, error or parse failures are logged, not thrown, so callers receive whatever
            // was collected, which is empty if the failure came before the loop.
            Log.Warn(exc, "unable to process Sharepoint users: " + exc.Message);
        }

        Log.Debug(string.Format("GetSiteGroups complete: {0}", groupResults.Count));

        return groupResults;
    }

    /// <summary>
    /// Same platform split and default endpoint as GetSiteGroups, but parsing is left to
    /// SharePointXmlParser.ParseUserCollection. Any failure is logged and yields an empty list.
    /// </summary>
    public override List<OneDriveUserCollection.Result> GetSiteUsers(string strURL = null)
    {
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.ADFS && MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            return base.GetSiteUsers(strURL);
        }

        if (strURL == null)
        {
            strURL = OneDriveConfig.AuthenticateUrl + "/_vti_bin/SWhiteboardDocumentServer.asmx";
        }
        //Get the response for the users raw data
        Log.Debug(string.Format("Begin GetSiteUsers"));

        List<OneDriveUserCollection.Result> userResults = new List<OneDriveUserCollection.Result>();

        try
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper(MigrationConfiguration);

            XmlDocument xmlDoc = new XmlDocument();

            var responseXmlString = webRequestHelper.MakePostRequestXmlUTF8(
                strURL,
                "http://tempuri.org/ListUsers",
                AdminUser,
                AdminPassword,
                TenantName,
                0);

            Log.Debug("Got response from ListUsers");

            return SharePointXmlParser.ParseUserCollection(responseXmlString);
        }
        catch (Exception exc)
        {
            Log.Warn(exc, "unable to process Sharepoint users: " + exc.Message);
        }

        return userResults;
    }

    /// <summary>
    /// Finds the first library whose title matches file, ignoring case under the current culture,
    /// and processes it with downloadDocuments true. On-premises that means
    /// DocumentCollectionPreProcess runs one request with docId as its row limit and no callbacks.
    /// </summary>
    public void ProcessListByTitle(int docId, string file)
    {
        InternalSharePointList list = SharePointLists.FirstOrDefault(col => string.Equals(col.Title, file, StringComparison.CurrentCultureIgnoreCase));

        if (list != null)
        {
            ProcessFilesFolders(null, new HashSet<string>(), docId, list.Id, null, null, null, null, true);
        }
        else
        {
            throw new Exception(string.Format("list: {0} not found in {1}", file, MigrationConfiguration.SharePointOnPremiseTeamSiteUrlExport));
        }
    }

    /// <summary>
    /// Order matters here: the URL must be resolved before GetSharePointDetail, the clients must
    /// exist before LoadGroupsAndUsers, and GetSiteLists comes last because on-premises it needs
    /// requestHelper and AuthenticateUrl.
    /// </summary>
    public override void SetUp(bool migrateToOneDrive, IOneDriveConfig configuration, bool debugVersion = false, bool processOnlyOneDrive = false)
    {
        UseEmailUserId = migrateToOneDrive;

        OneDriveConfig = configuration;

        // Without OneDrive migration the personal site is resolved from MySharePointHost;
        // otherwise the configured team site URL must be non-empty or setup stops with an
        // ArgumentException.
        if (migrateToOneDrive == false)
        {
            ResolvePersonalUrl(OneDriveConfig.MySharePointHost);
        }
        else
        {
            if (MigrationConfiguration.SharePointOnPremiseTeamSiteUrlExport.Length == 0)
            {
                Log.Warn("SharePointOnPremiseTeamSiteUrlExport not set. Open Control Panel or EWSEditor.exe to set");
                throw new ArgumentException("SetupFileImportOption is missing", "Configuration.SetupFileImportOption");
            }

            string team = ResolveSiteUrl(MigrationConfiguration.SharePointOnPremiseTeamSiteUrlExport);

            Log.Debug("using sharepoint team site to export: " + team);

            OneDriveConfig.AuthenticateUrl = team;
        }

        // On-premises skips both Authenticate and the OneDriveApi client and builds only the
        // WebTransport. Other platforms validate credentials first and then build both clients.
        if (OneDriveConfig.AuthenticateUrl != null)
        {
            GetSharePointDetail(null);

            if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
            {
                Authenticate(OneDriveHelper.SharePointUserId(AdminUser, TenantName));

                SharePointClient = new OneDriveApi(MigrationConfiguration, AdminUser, AdminPassword, true, true, TenantName);

                SiteClient = new WebTransport(MigrationConfiguration, OneDriveConfig.AuthenticateUrl, AdminUser, AdminPassword, true, true, TenantName);
            }
            else if (MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.SPOnPremise)
            {
                SiteClient = new WebTransport(MigrationConfiguration, OneDriveConfig.AuthenticateUrl, AdminUser, AdminPassword, true, true, TenantName);
            }

            // processOnlyOneDrive skips loading users and groups. Permission parsing later looks
            // names up in UserEmailsByLogin, and with this skip the lookups may find no entries.
            if (!processOnlyOneDrive)
            {
                LoadGroupsAndUsers();
            }

            GetSiteLists();
        }
        else
        {
            throw new Exception("Unable to set authenticateUrl for OneDrive");
        }
    }

    /// <summary>
    /// Posts a GetWebs request for the configured SharePointUserId to the personal host. It then
    /// picks the first web element whose first Name matches a table value and takes that web's
    /// relative URL.
    /// </summary>
    private void LoadPersonalSiteUrl(string personalUrl)
    {
        try
        {
            string host = personalUrl + "/_vti_bin/SWhiteboardDocumentServer.asmx";

            Log.Debug("Begin loading web configuration");
            WebRequestHelper webRequestHelper = new WebRequestHelper(MigrationConfiguration);

            string req =
                string.Format(@"<GetWebs xmlns='http://tempuri.org/'>
      				<ID>{0}</ID>
                    <deviceCategoryEnum>Web</deviceCategoryEnum>
                    <webTemplateEnum>SPSPERS</webTemplateEnum>
                    <title></title>
                    <publicationTypeEnum>Inherit</publicationTypeEnum>
                    <indexingStatusEnum>Skip</indexingStatusEnum>
                    <dnsTypeEnum>Inherit</dnsTypeEnum>
                    <securityTypeEnum>Inherit</securityTypeEnum>
                    <isAnonymous>false</isAnonymous>
                    <isBrowserEnabled>false</isBrowserEnabled>
                    <isPublishingElevated>false</isPublishingElevated>
                    <isRoleImportable>false</isRoleImportable>
                    <includeUsers>false</includeUsers>
                    <includeGroups>false</includeGroups>
                    <orderingType>DateModifiedDescending</orderingType>
                    <sortControlType>SortNameAscending</sortControlType>
                    <removeExisting>false</removeExisting>
                </GetWebs>", OneDriveConfig.SharePointUserId);

            XmlDocument xmlDoc = new XmlDocument();

            Log.Debug("Get Initial Request to Get Webs: " + personalUrl + " / " + TenantName);

            var response = webRequestHelper.MakePostRequestXmlUTF8(host, req, AdminUser, AdminPassword, TenantName, 0);

            string errorCode = string.Empty;

            XmlTextExtractor.ExtractText(response, ref errorCode);

            // A non-empty error code from the extractor becomes an exception, which the catch
            // below logs and rethrows.
            if (!string.IsNullOrEmpty(errorCode))
            {
                throw new Exception(errorCode);
            }

            xmlDoc.LoadXml(response);

            foreach (XmlElement web in xmlDoc.GetElementsByTagName(StringTable.xp(1968628242)))
            {
                if (web == null)
                {
                    break;
                }

                XmlNodeList names = web.GetElementsByTagName("Name");

                if (names == null)
                {
                    break;
                }

                if (names[0].InnerText.Equals(StringTable.xp(1968685965)))
                {
                    XmlNodeList urls = web.GetElementsByTagName(StringTable.xp(1968628237));

                    // The relative URL is appended to personalUrl for AuthenticateUrl and kept on
                    // its own as OneDriveFolderPath; the first match ends the scan.
                    if (urls.Count > 0)
                    {
                        OneDriveConfig.AuthenticateUrl = personalUrl + urls[0].InnerText;
                        OneDriveConfig.OneDriveFolderPath = urls[0].InnerText;
                        Log.Debug("OneDriveConfig.AuthenticateUrl = " + OneDriveConfig.AuthenticateUrl);
                        Log.Debug("onedriveconfig.onedrivefolderpath = " + OneDriveConfig.OneDriveFolderPath);
                        break;
                    }
                }
            }

            // If no web matched and nothing set AuthenticateUrl earlier, the import is aborted
            // rather than continuing without a site URL.
            if (string.IsNullOrEmpty(OneDriveConfig.AuthenticateUrl))
            {
                Log.Warn("Unable to located dbsbite in Current Cookie for user: " + OneDriveConfig.SharePointUserId);
                throw new ImportAbortedException(string.Format("Unable to located dbsbite in Current Cookie for user: {0}", InputUrl));
            }
        }
        catch (Exception exc)
        {
            // Every failure, including the abort above, is logged and rethrown, so SetUp stops.
            Log.Warn(exc, "Unable to load personal site url: " + exc.Message);
            throw;
        }
    }

    /// <summary>
    /// On-premises, reads the list collection from lists.asmx and keeps only lists that are not
    /// hidden, have base type DocumentLibrary and whose base template is in ExcludedBaseTemplates.
    /// It then loads role assignments for each kept list.
    /// </summary>
    public override void GetSiteLists()
    {
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            base.GetSiteLists();
            return;
        }

        string strURL = OneDriveConfig.AuthenticateUrl + "/_vti_bin/lists.asmx";

        var responseXmlString = requestHelper.MakePostRequestXmlUTF8(
                 strURL,
                 "http://schemas.microsoft.com/sharepoint/soap/GetListCollection",
                 AdminUser,
                 AdminPassword,
                 TenantName,
                 0);

        SharePointLists = SharePointXmlParser.ParseListsXml(responseXmlString).Where(col => !col.Hidden && col.BaseType == "DocumentLibrary" && ExcludedBaseTemplates.Contains(col.BaseTemplate)).ToList();

        Log.Debug("Begin GetSiteLists:{0}:{1}", OneDriveConfig.AuthenticateUrl, SharePointLists.Count());

        if (SharePointLists != null)
        {
            foreach (InternalSharePointList s in SharePointLists)
            {
                // Permission failures are logged inside GetSiteListPermissions, so one bad list
                // does not stop the others.
                GetSiteListPermissions(s);

                Log.Debug("GetSiteLists: {0}/{1}:{2}::{3}/{4}", new object[] { s.Title, s.Id, s.ItemCount, s.Hidden, s.BaseType });
            }
        }
    }

    /// <summary>
    /// On-premises this does nothing; only other platforms load the site detail from the base
    /// reader.
    /// </summary>
    public override void GetSharePointDetail(string sharepointUrl = null)
    {
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            base.GetSharePointDetail(sharepointUrl);
        }
    }

    /// <summary>
    /// The on-premises batch limit is fixed at 5000 rather than taken from the base reader.
    /// </summary>
    public override uint MaxItemsPerThrottledOperation()
    {
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            return base.MaxItemsPerThrottledOperation();
        }
        else
        {
            return 5000;
        }
    }

    /// <summary>
    /// On-premises, collects every item of the list first, using the configured export batch size
    /// as the row limit. The whole list then goes to preProcessList once, and after that each item
    /// goes to action with false as the second argument.
    /// </summary>
    public override void ProcessFilesFolders(ProcessOneDriveItemDelegate action, bool downloadFiles, IImportMonitor excel, UserStatistics stats, HashSet<string> sharePointDirectories, Guid listId, MapListItemDelegate mapped, PreProcessDelegate preProcessList, bool memoryOptimization = true)
    {
        //Process Lib
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            base.ProcessFilesFolders(action, downloadFiles, excel, stats, sharePointDirectories, listId, mapped, preProcessList, memoryOptimization);
            return;
        }

        List<InternalSharePointItem> filesAndfolders = ProcessFilesFoldersOnPremise(listId.ToString(), MigrationConfiguration.SharePointOnPremiseBatchSizeExport, downloadFiles, IsGoogleMigration, AdminDomain);

        if (preProcessList != null)
        {
            preProcessList(filesAndfolders);
        }

        if (action != null)
        {
            foreach (InternalSharePointItem af in filesAndfolders)
            {
                action(af, false);
            }
        }

        // After the items are handled, the monitor records its stored ids. When files were
        // downloaded it is told to stop processing folders.
        if (excel != null)
        {
            excel.ProcessStoredIds(stats, MessageType.INFO, null);
            if (downloadFiles)
            {
                excel.ProcessFolders = false;
            }
        }
    }

    /// <summary>
    /// On-premises this overload hands off to DocumentCollectionPreProcess, passing docId as the
    /// row limit.
    /// </summary>
    public override void ProcessFilesFolders(ProcessOneDriveItemDelegate action,
                       HashSet<string> sharePointDirectories,
                       int docId,
                       Guid listId,
                       MapListItemDelegate mapped,
                       PreProcessDelegate preProcessDelegate,
                       UserStatistics userStatistic,
    ListItemCollectionPosition lastPosition = null, bool downloadDocuments = false)
    {
        //Process Lib
        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.SPOnPremise)
        {
            base.ProcessFilesFolders(action, sharePointDirectories, docId, listId, mapped, preProcessDelegate, userStatistic, lastPosition, downloadDocuments);
            return;
        }

        DocumentCollectionPreProcess(docId, listId, preProcessDelegate, userStatistic, downloadDocuments, IsGoogleMigration, AdminDomain);
    }

    /// <summary>
    /// Pages through list items for shareId, posting the same query document each time and updating
    /// its paging attribute in place. Each page goes to preProcessList on its own, rather than all
    /// pages together. memRunAtATime is passed on to the permission parser, and byPass to the item
    /// parser.
    /// </summary>
    private void DocumentCollectionPreProcess(int batchLimit, Guid shareId, PreProcessDelegate preProcessList, UserStatistics export, bool downloadDocuments, bool memRunAtATime, string byPass)
    {
        Log.Debug(string.Format("Begin DocumentCollectionPreProcess: {0}/{1}", OneDriveConfig.AuthenticateUrl, downloadDocuments));
        int x;

        XmlDocument xmlDoc;

        XmlNodeList rows;

        string url;

        List<InternalSharePointItem> fileListItemInfos;

        XmlNamespaceManager nsmgr;

        string host = OneDriveConfig.AuthenticateUrl + "/_vti_bin/Lists.asmx";

        var request = string.Format(StringTable.xp(1968697401), shareId, StringTable.xp(1968698105), batchLimit);

        xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(request);
        nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
        nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

        // root is the Query element of the request. Its first child's ows_MetaInfo attribute is
        // what the paging step below rewrites between requests.
        XmlNode root = xmlDoc.SelectSingleNode("//Query", nsmgr);

        var accumulateChanges = string.Empty;

        // The status text is captured once before paging, so each page's update replaces only the
        // count. For example, "Listing" becomes "Listing found: 120 items" and then "Listing
        // found: 80 items", not a growing string.
        if (export != null)
        {
            accumulateChanges = export.Status;
        }

        do
        {
            var xmlResult = requestHelper.MakePostRequestXmlUTF8(host, xmlDoc.OuterXml,
                AdminUser,
                AdminPassword, TenantName, 0);

            XmlDocument result2 = new XmlDocument();
            result2.LoadXml(xmlResult);

            rows = result2.GetElementsByTagName("z:row");

            fileListItemInfos = SharePointXmlParser.ParseItems(xmlResult, rows, MigrationConfiguration, byPass);

            // Sharing lookups run only when a sharing type is configured and documents are not
            // being downloaded. Each item costs one extra GET to its GetSharingInformation
            // endpoint.
            if (MigrationConfiguration.SharePointOnPremiseDocumentSharingType != 0 && !downloadDocuments)
            {
                foreach (InternalSharePointItem info in fileListItemInfos)
                {
                    url = string.Format("{0}/_api/web/lists('{1}')/items({2})/GetSharingInformation?$expand=permissionsInformation", OneDriveConfig.AuthenticateUrl, shareId, info.ItemId);

                    string jsonResponse = requestHelper.MakeGetRequest(url,
                        OneDriveConfig.AuthenticateUrl,
                        AdminUser,
                        AdminPassword,
                        false,
                        0,
                        TenantName);

                    PreProcessPermissions(jsonResponse, info, memRunAtATime);
                }
            }
            if (preProcessList != null)
            {
                preProcessList(fileListItemInfos);
            }

            // url was last used for the sharing request, so it is cleared before paging. Otherwise
            // a stale value would keep the loop running. If several rows carry ows_MetaInfo, the
            // last one wins.
            url = string.Empty;
            for (x = 0; x < rows.Count; x++)
            {
                if (rows[x].Attributes["ows_MetaInfo"] != null)
                {
                    Log.Debug("Processing ows_MetaInfo Rows");

                    url = rows[x].Attributes["ows_MetaInfo"].Value;

                    root.ChildNodes[0].Attributes["ows_MetaInfo"].InnerText = url;

                    Log.Debug("ows_MetaInfo value:" + url);
                }
            }

            if (export != null)
            {
                export.UpdateStatus(accumulateChanges + " found: " + fileListItemInfos.Count + " items", MigrationState.IN_PROGRESS);
            }
        } while (!(String.IsNullOrEmpty(url) || downloadDocuments));
    }

    /// <summary>
    /// Collects all items of a list into one list by paging the same way as
    /// DocumentCollectionPreProcess. downloadFile picks a view that includes documents instead of
    /// folders only.
    /// </summary>
    private List<InternalSharePointItem> ProcessFilesFoldersOnPremise(string stringId, int RowLimit, bool downloadFile, bool memRunAtATime, string bypass)
    {
        Log.Debug("Begin ProcessFilesFolders: {0}/{1}", downloadFile ? StringTable.xp(1968662658) : StringTable.xp(1968662686), OneDriveConfig.AuthenticateUrl);

        string viewString;

        string host = OneDriveConfig.AuthenticateUrl + "/_vti_bin/Lists.asmx";

        if (downloadFile)
        {
            viewString = "SSharePointProviderAllDocuments";
        }
        else
        {
            viewString = "SSharePointFoldersOnly";
        }
        var request = string.Format(StringTable.xp(1968622796), new object[] { stringId, viewString, StringTable.xp(1968698105), RowLimit });

        List<InternalSharePointItem> myItems = new List<InternalSharePointItem>();

        XmlDocument xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(request);

        XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
        nsmgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

        XmlNode root = xmlDoc.SelectSingleNode("//Query", nsmgr);

        string url = string.Empty;

        do
        {
            var result2 = requestHelper.MakePostRequestXmlUTF8(host,
                xmlDoc.OuterXml,
                AdminUser,
                AdminPassword, TenantName, 0);

            XmlDocument xmlDoc2 = new XmlDocument();

            xmlDoc2.LoadXml(result2);

            XmlNodeList rows = xmlDoc2.GetElementsByTagName("z:row");

            var res = SharePointXmlParser.ParseItems(result2, rows, MigrationConfiguration, bypass);

            // With a sharing type configured, each item's ACL comes from its sharing page;
            // otherwise it gets an empty ACL list. In both cases Hash is cleared and metadata is
            // reset to an empty list.
            bool preProcessPermissions = MigrationConfiguration.SharePointOnPremiseDocumentSharingType != 0;

            foreach (InternalSharePointItem file in res)
            {
                if (preProcessPermissions)
                {
                    url = string.Format("{0}/_api/web/lists('{1}')/items({2})/GetSharingInformation?$expand=permissionsInformation",
                        OneDriveConfig.AuthenticateUrl,
                        stringId,
                        file.ItemId);

                    Log.Debug("Getting Metadata for Item::" + file.Title + " Url::" + url);

                    string jsonResponse = requestHelper.MakeGetRequest(
                        url,
                        OneDriveConfig.AuthenticateUrl,
                        AdminUser,
                        AdminPassword,
                        false,
                        0,
                        TenantName);

                    PreProcessPermissions(jsonResponse, file, memRunAtATime);
                }
                else
                {
                    file.AclItems = new List<AclItem>();
                }

                file.Hash = string.Empty;

                file.SharePointMetaData = new List<SharePointMetaData>();
            }

            myItems.AddRange(res);

            // This reset is required because url was just reused for the sharing request; without
            // it the loop condition would see that URL and never finish.
            url = string.Empty;

            for (int x = 0; x < rows.Count; x++)
            {
                if (rows[x].Attributes["ows_MetaInfo"] != null)
                {
                    Log.Debug("Processing ows_MetaInfo Rows");

                    url = rows[x].Attributes["ows_MetaInfo"].Value;

                    root.ChildNodes[0].Attributes["ows_MetaInfo"].InnerText = url;

                    Log.Debug("ows_MetaInfo value:" + url);
                }
            }
        } while (!String.IsNullOrEmpty(url));

        return myItems;
    }

    private void PreProcessPermissions(string jsonResponse, InternalSharePointItem siteMapping, bool getWithMetadata)
    {
        string row, principalId, metaDataField;
        string[] values, valuesWithMetadata;

        List<AclItem> aclItems = new List<AclItem>();

        if (!String.IsNullOrEmpty(jsonResponse) && siteMapping != null && jsonResponse.Contains("<!-- Copyright (c) Microsoft Corporation.  All rights reserved. -->"))
        {
            HtmlDocument htmlDoc = new HtmlDocument();

            htmlDoc.LoadHtml(jsonResponse);

            var permissionRows = htmlDoc.DocumentNode.SelectSingleNode(StringTable.xp(1968696432))
                .Descendants("tr")
                .Skip(1)
                .Select(pnl => pnl.Elements("td").Select(col => col.InnerText.Trim()).ToList())
                .ToList();

            foreach (var innerText in permissionRows)
            {
                values = innerText.ToArray();
                row = string.Empty;
                principalId = string.Empty;
                metaDataField = string.Empty;

                bool skippedTitle = false;

                // A 4-cell row drops one leading cell and a 5-cell row drops two; the next three
                // cells are scope, principal and role. For example, ["", "This List", "dom\\bob",
                // "Read"] gives scope "site", principal "dom\\bob" and role "Read" before role
                // parsing.
                if (values.Count() == 4)
                {
                    valuesWithMetadata = values.Skip(1).ToArray();

                    row = !String.IsNullOrEmpty(valuesWithMetadata[0]) ? valuesWithMetadata[0].ToLower() : String.Empty;

                    row = "this list".Equals(row) ? "site" : row;

                    principalId = valuesWithMetadata[1];
                    metaDataField = valuesWithMetadata[2];
                }
                else if (values.Count() == 5)
                {
                    valuesWithMetadata = values.Skip(2).ToArray();

                    row = !String.IsNullOrEmpty(valuesWithMetadata[0]) ? valuesWithMetadata[0].ToLower() : String.Empty;

                    row = "this list".Equals(row) ? "site" : row;

                    principalId = valuesWithMetadata[1];
                    skippedTitle = true;
                    metaDataField = valuesWithMetadata[2];
                }

                // Rows with more than five cells pass this test, but their scope, principal and
                // role are still empty, so the emptiness check below drops them.
                if (values.Count() > 3)
                {
                    // The role cell is reduced by RoleHelper.ParseFirstRole, with getWithMetadata
                    // controlling how it is read.
                    metaDataField = RoleHelper.ParseFirstRole(metaDataField, getWithMetadata);

                    Log.Debug("Found: {0}, {1}, {2}, {3}, {4}, {5}, {6}", new object[] { principalId, row, metaDataField, siteMapping.ItemId, siteMapping.UniqueId, siteMapping.Title, skippedTitle });

                    // An entry is kept only if scope, principal and role are all non-empty and the
                    // role is neither "Change Permissions" nor the inheritance notice.
                    if (!String.IsNullOrEmpty(metaDataField) &&
                        !String.IsNullOrEmpty(principalId) &&
                        !String.IsNullOrEmpty(row) &&
                        !"Change Permissions".Equals(metaDataField) && !"This item inherits permissions from its parent.".Equals(metaDataField))
                    {
                        if (!String.IsNullOrEmpty(principalId))
                        {
                            // A principal found in UserEmailsByLogin is replaced by its mapped
                            // value; otherwise the login is kept as is.
                            if (UserEmailsByLogin.ContainsKey(principalId))
                                principalId = UserEmailsByLogin[principalId];
                        }

                        aclItems.Add(new AclItem
                        {
                            Scope = row,
                            User = principalId,
                            Role = metaDataField
                        });
                    }
                }
            }
        }
        else
        {
            Log.Debug("No Permission Changes Was Found");
        }

        siteMapping.AclItems = new List<AclItem>(aclItems);
    }

    /// <summary>
    /// Builds the library's role assignments from two posts. lists.asmx supplies the permission
    /// entries for this list, and Permissions.asmx supplies the role definitions. Each entry is
    /// then matched to a role by its access rights.
    /// </summary>
    private void GetSiteListPermissions(InternalSharePointList sharePointItem)
    {
        try
        {
            string strURL = OneDriveConfig.AuthenticateUrl + "/_vti_bin/lists.asmx";

            string envelope = string.Format(StringTable.xp(1968621786), sharePointItem.Id, StringTable.xp(1968660791));

            var responseXmlString = requestHelper.MakePostRequestXmlUTF8(
                strURL,
                envelope,
                AdminUser,
                AdminPassword, TenantName, 0);

            // An empty response sets an empty assignment list and parsing continues. Any exception
            // later is caught below.
            if (string.IsNullOrEmpty(responseXmlString))
            {
                Log.Warn("Empty list items response for list: " + sharePointItem.Title);
                sharePointItem.SharePointRoleAssignment = new List<SharePointRoleAssignment>();
            }

            List<SharePointPermissionObject> permissions = SharePointXmlParser.ParsePermissionObjects(responseXmlString);

            Log.Debug(string.Format("Found for {0}: {1}", sharePointItem.Title, permissions.Count));

            strURL = OneDriveConfig.AuthenticateUrl + "/_vti_bin/Permissions.asmx";

            envelope = StringTable.xp(1968622227);

            responseXmlString = requestHelper.MakePostRequestXmlUTF8(
                                  strURL,
                                  string.Format(envelope),
                                  AdminUser,
                                  AdminPassword, TenantName, 0);

            Log.Debug("Got GetPermissionCollection response for List " + sharePointItem.Title);

            List<SharePointRoleWithAccessRights> roleAccessRights = SharePointXmlParser.ParseRoles(responseXmlString);

            List<SharePointRoleAssignment> assignments = new List<SharePointRoleAssignment>();

            foreach (SharePointPermissionObject perm in permissions)
            {
                SharePointRoleAssignment sharepointRoleAssignment = new SharePointRoleAssignment();

                // Takes the first role definition whose AccessRights contains the entry's access
                // rights. Entries with no match are logged and left out of the assignments.
                SharePointRoleWithAccessRights roleAccessRight = roleAccessRights.FirstOrDefault(col => col.AccessRights.Contains(perm.AccessRights));

                if (roleAccessRight != null)
                {
                    // User entries become either a security group or a user, based on a cached
                    // GetUserInfo lookup, and their email goes through EmailExchangeMapping.
                    // Non-user entries become SharePoint groups with no email.
                    if (perm.MemberIsUser)
                    {
                        if (IsDomainGroup(perm.MemberName))
                        {
                            sharepointRoleAssignment.Member = new SharePointUser()
                            {
                                Email = EmailExchangeMapping(perm.MemberName),
                                LoginName = perm.MemberName,
                                PrincipalType = SharePointPrincipalType.SecurityGroup,
                                Title = perm.MemberName
                            };
                        }
                        else
                        {
                            sharepointRoleAssignment.Member = new SharePointUser()
                            {
                                Email = EmailExchangeMapping(perm.MemberName),
                                LoginName = perm.MemberName,
                                PrincipalType = SharePointPrincipalType.User,
                                Title = perm.MemberName
                            };
                        }
                    }
                    else
                    {
                        sharepointRoleAssignment.Member = new SharePointUser()
                        {
                            PrincipalType = SharePointPrincipalType.SharePointGroup,
                            LoginName = perm.MemberName,
                            Title = perm.MemberName
                        };
                    }

                    List<SharePointRoleAssignment.RoleDefinition> roleDefinitionBindings = new List<SharePointRoleAssignment.RoleDefinition>();

                    // Each assignment carries exactly one binding: the matched role's Id with
                    // RoleTypeKind None, pointing back at the same member object.
                    SharePointRoleAssignment.RoleDefinition binding = new SharePointRoleAssignment.RoleDefinition();

                    binding.Id = roleAccessRight.Id;
                    binding.RoleTypeKind = SharePointRoleType.None;

                    binding.Member = sharepointRoleAssignment.Member;

                    roleDefinitionBindings.Add(binding);

                    sharepointRoleAssignment.RoleDefinitionBindings = roleDefinitionBindings;

                    assignments.Add(sharepointRoleAssignment);
                }
                else
                {
                    Log.Debug("Unable to find match in assessRights");
                }
            }

            sharePointItem.SharePointRoleAssignment = assignments;
        }
        catch (Exception exc)
        {
            // Any failure is logged as an error and not rethrown, so the list keeps whatever
            // SharePointRoleAssignment it had before.
            Log.Error(exc, "Unable to process permissions for list: " + sharePointItem.Title);
        }
    }

    /// <summary>
    /// Returns the cached answer when present. Otherwise it asks GetUserInfo once and caches the
    /// answer, caching false when the lookup fails, so failed names are not retried.
    /// </summary>
    private bool IsDomainGroup(string titleOrPrincipal)
    {
        if (mapToGoogle.ContainsKey(titleOrPrincipal))
        {
            return mapToGoogle[titleOrPrincipal];
        }

        GetUserInfoUser user = GetUserInfoUser(titleOrPrincipal);

        if (user != null)
        {
            mapToGoogle[titleOrPrincipal] = user.IsDomainGroup;

            return user.IsDomainGroup;
        }
        else
        {
            mapToGoogle[titleOrPrincipal] = false;

            return false;
        }
    }

    /// <summary>
    /// Posts GetUserInfo for one login to usergroup.asmx. It returns null for an empty response,
    /// for a response containing "Name cannot begin", or on any exception, which is logged.
    /// </summary>
    private GetUserInfoUser GetUserInfoUser(string titleOrPrincipal)
    {
        try
        {
            string strURL = OneDriveConfig.AuthenticateUrl + "/_vti_bin/usergroup.asmx";

            string envelope =
                    string.Format(@"<GetUserInfo xmlns='http://schemas.microsoft.com/sharepoint/soap/'>
                                      <userLoginName>{0}</userLoginName>
                                    </GetUserInfo>", titleOrPrincipal);

            var responseXmlString = requestHelper.MakePostRequestXmlUTF8(
                strURL,
                envelope,
                AdminUser,
                AdminPassword, TenantName, 0);

            if (string.IsNullOrEmpty(responseXmlString))
            {
                Log.Warn("Unable to GetUserInfo for: " + titleOrPrincipal);
                return null;
            }
            else if (responseXmlString.Contains("Name cannot begin"))
            {
                return null;
            }

            return SharePointXmlParser.ParseUserInfo(responseXmlString);
        }
        catch (Exception exc)
        {
            Log.Warn(exc, "Unable to GetUserInfo for: " + titleOrPrincipal);
        }

        return null;
    }

    /// <summary>
    /// Only a non-empty name that is not already a valid email and has an entry in
    /// UserEmailsByLogin is replaced. Every other value, including null, is returned unchanged.
    /// </summary>
    private string EmailExchangeMapping(string user)
    {
        if (!string.IsNullOrEmpty(user) && !StringUtil.IsValidEmail(user) && UserEmailsByLogin.ContainsKey(user))
        {
            var displayUser = UserEmailsByLogin[user];
            Log.Debug("Print Off Email as: " + user + " -> " + displayUser);
            return displayUser;
        }

        return user;
    }

    /// <summary>
    /// Posts a fixed request to an endpoint under AuthenticateUrl and parses the reply into
    /// SharePointUser objects. Any failure is logged and an empty list is returned.
    /// </summary>
    public List<SharePointUser> GetSharePointUsers()
    {
        string strURL = OneDriveConfig.AuthenticateUrl + StringTable.xp(1968621515);

        Log.Debug(StringTable.xp(1968621358));

        List<SharePointUser> users = new List<SharePointUser>();

        try
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper(MigrationConfiguration);

            users = SharePointXmlParser.ParseUsers(webRequestHelper.MakePostRequestXmlUTF8(
                strURL,
                StringTable.xp(1968621413),
                AdminUser,
                AdminPassword,
                TenantName,
                0));
        }
        catch (Exception exc)
        {
            Log.Warn(exc, StringTable.xp(1968619970) + exc.Message);
        }

        return users;
    }
}
